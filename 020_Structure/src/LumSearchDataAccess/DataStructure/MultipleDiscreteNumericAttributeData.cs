/*
 * Wraps an ArticleAttribute as a multi-value numeric attribute whose Data is a List<double>. It
 * copies the source's fields and keeps base Data in step with Values.
 */
using System;
using System.Collections.Generic;

namespace Structure.LumSearchDataAccess.DataStructure {
    public class MultipleDiscreteNumericAttributeData : ArticleAttribute {
        /// <summary>
        /// The Data assignment goes through the hiding property below, so a non-null source Data
        /// that is not a List&lt;double&gt; throws InvalidCastException, and a null one leaves
        /// Values null. LocalizedDisplayName, Details and ParentId are not copied.
        /// </summary>
        public MultipleDiscreteNumericAttributeData(ArticleAttribute articleAttribute) {
            DataState = articleAttribute.DataState;
            Data = articleAttribute.Data;
            Type = AttributeType.MultipleNumeric;
            Id = articleAttribute.Id;
            ReplicationId = articleAttribute.ReplicationId;
            Translations = articleAttribute.Translations;
            IsDataMined = articleAttribute.IsDataMined;
            DataMinerVersion = articleAttribute.DataMinerVersion;
        }
        private List<double> _values;
        public List<double> Values {
            get {
                return _values;
            }
            set {
                var oldValue = _values;
                _values = value;
                // Compares references, so assigning the same list instance raises no change even
                // if its contents differ.
                if (oldValue != value) {
                    OnDataChanged("MultipleDiscreteNumericValues");
                }
                base.Data = value;
            }
        }

        /// <summary>
        /// Hides the base Data. A null assignment is ignored and the previous list stays.
        /// </summary>
        public new object Data {
            get {
                return Values;
            }
            set {
                if (value == null) {
                    return;
                }
                Values = (List<double>)value;
                base.Data = value;
            }
        }
    }
}
