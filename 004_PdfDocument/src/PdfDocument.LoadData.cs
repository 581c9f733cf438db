using System.Data;
using Newtonsoft.Json;

namespace PdfDocument
{
    public partial class PdfDocument
    {
        /// <summary>
        /// Each JSON holds one array under one key ("root", "Resources", "Manufacturer"); it becomes
        /// the report's data table of that name. The font is the report's "Font" variable.
        /// </summary>
        private void LoadData(string articleJson, string translationJson, string manufacturerInfoJson, string font)
        {
            _report.RegisterData(JsonConvert.DeserializeObject<DataSet>(articleJson));
            _report.RegisterData(JsonConvert.DeserializeObject<DataSet>(translationJson));
            _report.RegisterData(JsonConvert.DeserializeObject<DataSet>(manufacturerInfoJson));
            _report["Font"] = font;
        }
    }
}
