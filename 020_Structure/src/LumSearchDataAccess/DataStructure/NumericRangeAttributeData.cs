/*
 * Wraps an ArticleAttribute as a numeric range attribute whose Data is a RangeValue with Min and
 * Max, copying the source's fields.
 */
using Launch.DataStructure;
using System;
using System.Linq;

namespace Structure.LumSearchDataAccess.DataStructure {
    public class NumericRangeAttributeData : ArticleAttribute {
        public NumericRangeAttributeData(ArticleAttribute articleAttribute) {
            DataState = articleAttribute.DataState;
            Data = articleAttribute.Data;
            Value = (RangeValue)Data; 
            Type = AttributeType.Range;
            Id = articleAttribute.Id;
            ReplicationId = articleAttribute.ReplicationId;
            Translations = articleAttribute.Translations;
            IsDataMined = articleAttribute.IsDataMined;
            DataMinerVersion = articleAttribute.DataMinerVersion;
        }
        private RangeValue _value;
        public RangeValue Value {
            get { 
                return _value; 
            }
            set { 
                var oldValue = Value;
                _value = value;
                // Compares by Min and Max only. Setting {1, 5} over {1, 5} raises nothing and
                // leaves base.Data as it was; {1, 6} raises RangeValue and updates base.Data.
                if (oldValue.Min != value.Min || oldValue.Max != value.Max) {
                    OnDataChanged("RangeValue");
                    base.Data = Value;
                }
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
                Value = (RangeValue)value;
                // base.Data is set here even when the range was unchanged and the Value setter
                // skipped it.
                base.Data = value;
            }
        }
    }
}
