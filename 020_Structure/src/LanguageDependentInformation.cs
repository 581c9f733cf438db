using System;
using System.Collections.Generic;

namespace Structure
{
    /// <summary>
    /// One row of the LanguageDependentInfo table: a text in the language LangID, with its
    /// translations into other languages by language id.
    /// </summary>
    [Serializable]
    public class LanguageDependentInformation : Information
    {
        public int LangID { get; set; }

        /// <summary>
        /// The name the link to this text carries (LanguageDependentInfoLink.TypeName).
        /// </summary>
        public string TypeName { get; set; }

        public Dictionary<int, string> Translations { get; set; } = new Dictionary<int, string>();

        /// <summary>
        /// Set when the translations were changed and have to be stored with the text.
        /// </summary>
        public bool SaveTranslations { get; set; }

        /// <summary>
        /// Whatever the reader attaches, e.g. the id and sub type of the node it belongs to.
        /// </summary>
        public object Tag { get; set; }

        /// <summary>
        /// The text in the language: the content when it is in that language, else the
        /// translation, else an empty string.
        /// </summary>
        public string GetContent(int langID)
        {
            if (LangID == langID)
            {
                return Content;
            }

            return Translations.TryGetValue(langID, out string translation) ? translation : string.Empty;
        }
    }
}
