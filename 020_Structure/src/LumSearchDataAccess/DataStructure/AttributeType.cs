/*
 * Attribute value kinds and data states. Both number their members implicitly from zero, so
 * reordering members changes their numbers.
 */
using System;

namespace Structure.LumSearchDataAccess.DataStructure
{
    public enum AttributeType
    {
        Tagged,
        Numeric,
        String,
        Range,
        MultipleNumeric,
    }

    public enum DataState
    {
        Empty = 0,
        Unchanged,
        UnconfirmedChange,
        ConfirmedChange,
        MultipleValues,
    }
}
