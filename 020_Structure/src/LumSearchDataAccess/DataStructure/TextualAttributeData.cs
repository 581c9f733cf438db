/*
 * Wraps an ArticleAttribute as a text attribute, storing Data as a string in Value and copying the
 * source's fields.
 */
using System;

namespace Structure.LumSearchDataAccess.DataStructure {
    public class TextualAttributeData : ArticleAttribute {
        public TextualAttributeData(ArticleAttribute articleAttribute) {
            DataState = articleAttribute.DataState;
            // A non-null source Data that is not a string throws InvalidCastException in the Data
            // setter; a null one leaves Value null.
            Data = articleAttribute.Data;
            Type = AttributeType.String;
            Id = articleAttribute.Id;
            ReplicationId = articleAttribute.ReplicationId;
            Translations = articleAttribute.Translations;
            IsDataMined = articleAttribute.IsDataMined;
            DataMinerVersion = articleAttribute.DataMinerVersion;
        }
        private string _value;
        public string Value {
            get {
                return _value;
            }
            set {
                var oldValue = _value;
                _value = value;
                // String inequality compares contents, so assigning equal text held in a different
                // instance raises nothing.
                if (oldValue != value) {
                    OnDataChanged("NumericValue");
                }
                base.Data = value;
            }
        }

        public new object Data {
            get {
                return Value;
            }
            set {
                // Null is ignored, so Data cannot clear the text; only the Value setter can set it
                // to null.
                if (value == null) {
                    return;
                }
                Value = (string)value;
                base.Data = value;
            }
        }
    }
}
