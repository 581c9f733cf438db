/*
 * Wraps an ArticleAttribute as a yes/no tag attribute, storing Data as a bool in IsTagged and
 * copying the source's fields.
 */
using System;

namespace Structure.LumSearchDataAccess.DataStructure {
    public class TaggedAttributeData : ArticleAttribute {
        public TaggedAttributeData(ArticleAttribute articleAttribute) {
            DataState = articleAttribute.DataState;
            // A non-null source Data must be a boxed bool, or the cast in the Data setter throws
            // InvalidCastException. A null one leaves IsTagged false.
            Data = articleAttribute.Data;
            Type = AttributeType.Tagged;
            Id = articleAttribute.Id;
            ReplicationId = articleAttribute.ReplicationId;
            Translations = articleAttribute.Translations;
            IsDataMined = articleAttribute.IsDataMined;
            DataMinerVersion = articleAttribute.DataMinerVersion;
        }
        private bool _isTagged;
        public bool IsTagged {
            get {
                return _isTagged;
            }
            set {
                var oldValue = _isTagged;
                _isTagged = value;
                if (oldValue != value) {
                    OnDataChanged("IsTagged");
                }
                // base.Data always receives the new bool, whether it changed or not.
                base.Data = value;
            }
        }

        public new object Data {
            get {
                return IsTagged;
            }
            set {
                if (value == null) {
                    return;
                }
                IsTagged = (bool)value;
                base.Data = value;
            }
        }
    }
}
