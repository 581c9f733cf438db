using System;

namespace Structure
{
    /// <summary>
    /// A language dependent information together with the type and sub type of the node it was
    /// found at.
    /// </summary>
    [Serializable]
    public class LanguageDependentInformationInstance : LanguageDependentInformation
    {
        public int NodeType { get; set; }

        public int NodeSubType { get; set; }

        /// <summary>
        /// Copies every value of the information (the translations as a new dictionary).
        /// </summary>
        public void FillFromObject(LanguageDependentInformation ldi)
        {
            ID = ldi.ID;
            InformationTypeID = ldi.InformationTypeID;
            DialDefined = ldi.DialDefined;
            Content = ldi.Content;
            NumericContent = ldi.NumericContent;
            LangID = ldi.LangID;
            TypeName = ldi.TypeName;
            Translations = new System.Collections.Generic.Dictionary<int, string>(ldi.Translations);
            SaveTranslations = ldi.SaveTranslations;
            Tag = ldi.Tag;
        }
    }
}
