/*
 * Defines the general attribute record that the importer builds and the typed attribute classes
 * copy from. It holds identity, type, display name, translations, optional detail attributes and
 * an untyped Data value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Structure.LumSearchDataAccess.DataStructure {
    public class ArticleAttribute : INotifyPropertyChanged, IArticleAttribute {
        public event PropertyChangedEventHandler PropertyChanged;
        public string DataMiningKeywords {
            get;
            set;
        }

        public bool IsDataMined {
            get;
            set;
        }

        public int DataMinerVersion {
            get;
            set;
        }

        public AttributeType Type { 
            get; 
            set; 
        }
        public int Id { 
            get; 
            set; 
        }
        public string ReplicationId { 
            get; 
            set; 
        }
        public string LocalizedDisplayName { 
            get; 
            set; 
        }
        public DataState DataState { 
            get; 
            set; 
        }

        public List<ArticleAttribute> Details {
            get;
            set;
        }

        public List<KeyValuePair<int, string>> Translations {
            get;
            set;
        }

        /// <summary>
        /// A public field, not a property. The importer sets it to 0 for top-level attributes and
        /// to the owning attribute's Id for details.
        /// </summary>
        public int ParentId;
        /// <summary>
        /// The derived classes hide this property with new, so a read depends on the reference's
        /// static type. Reading through an ArticleAttribute reference returns this base value, not
        /// the subclass's typed value.
        /// </summary>
        public object Data {
            get;
            set;
        }

        /// <summary>
        /// Has no body, so the change notices from derived setters stop here; only
        /// OnPropertyChanged raises PropertyChanged.
        /// </summary>
        protected void OnDataChanged(string propertyName) {
        }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e) {
            PropertyChanged?.Invoke(this, e);
        }
    }
}
