/*
 * Wraps an ArticleAttribute as a single numeric attribute, copying its fields and storing Data as
 * a double in Value.
 */
using System;

namespace Structure.LumSearchDataAccess.DataStructure {
    public class NumericAttributeData : ArticleAttribute {
        public NumericAttributeData(ArticleAttribute articleAttribute) {
            DataState = articleAttribute.DataState;
            Data = articleAttribute.Data;
            Type = AttributeType.Numeric;
            Id = articleAttribute.Id;
            ReplicationId = articleAttribute.ReplicationId;
            Translations = articleAttribute.Translations;
            IsDataMined = articleAttribute.IsDataMined;
            DataMinerVersion = articleAttribute.DataMinerVersion;
        }
        private double _value;
        public double Value {
            get {
                return _value;
            }
            set {
                var oldValue = _value;
                _value = value;
                if (oldValue != value) {
                    OnDataChanged("NumericValue");
                }
                // base.Data receives the boxed double after every set, changed or not.
                base.Data = value;
            }
        }

        public new object Data {
            get {
                return Value;
            }
            set {
                if (value == null) {
                    return;
                }
                Value = Convert.ToDouble(value);
                // Overwrites what the Value setter stored, so base.Data keeps the original object,
                // e.g. the string "2.5", while Value holds 2.5.
                base.Data = value;
            }
        }
    }
}
