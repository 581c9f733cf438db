/*
 * A list of column descriptions that can be filled from an existing list and filtered down to its
 * key columns.
 */
using System.Collections.Generic;

namespace DBStructureComparer;

public class ComparerFieldList : List<ComparerField>
{
    public ComparerFieldList()
    {
    }

    public ComparerFieldList(List<ComparerField> list)
        : this()
    {
        AddRange(list);
    }

    /// <summary>
    /// Builds a new list on every read and keeps list order, so editing the result leaves this
    /// collection unchanged.
    /// </summary>
    public List<ComparerField> PrimaryKeys
    {
        get
        {
            var retValue = new List<ComparerField>();
            foreach (var comparerField in this)
            {
                if (comparerField.IsPartOfKey)
                    retValue.Add(comparerField);
            }
            return retValue;
        }
    }
}
