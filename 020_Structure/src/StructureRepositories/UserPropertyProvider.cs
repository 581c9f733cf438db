using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Globalization;
using Dial.Data.OleDatabases;
using Structure;
using StructureEnums;

namespace StructureRepositories
{
    /// <summary>
    /// Writes the user-defined properties of a luminaire onto an article loaded through DBA, when
    /// ULDEngine.WriteUserDefinedProperties asks for them: each information of the article whose type
    /// is not dial defined, named by its type's label, with its text (else its number).
    /// </summary>
    public partial class UserPropertyProvider
    {
        private readonly DBA _dba;

        public UserPropertyProvider(DBA dba)
        {
            _dba = dba;
        }

        public void SetUserProperties(Article article)
        {
            SetUserProperties(article, false);
        }

        public void SetUserProperties(Article article, bool transaction)
        {
            if (article == null)
            {
                return;
            }

            var labels = new Dictionary<int, string>();
            var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
            {
                new OleDatabaseCommandParameter("DialDefined", OleDbType.Integer, (int)DialDefinedValues.DialDefined)
            };
            using (DataTable types = _dba.ExecuteDBQuery(
                       "SELECT ID, Label FROM InformationType WHERE DialDefined Is Null Or DialDefined <> [DialDefined:]", parameters, transaction))
            {
                foreach (DataRow row in types.Rows)
                {
                    labels[Convert.ToInt32(row["ID"])] = Convert.ToString(row["Label"]);
                }
            }

            article.UserProperties.Clear();
            foreach (Structure.Information info in article.Infos)
            {
                if (labels.TryGetValue(info.InformationTypeID, out string label))
                {
                    article.UserProperties[label] = string.IsNullOrEmpty(info.Content)
                        ? info.NumericContent.ToString(CultureInfo.InvariantCulture)
                        : info.Content;
                }
            }
        }
    }
}
