/*
 * Holds one attribute group as the importer reads it: id, replication id, display name, the
 * attributes whose group id matches, and its (language id, text) translations.
 */
using System.Collections.Generic;

namespace Structure.LumSearchDataAccess.DataStructure {
    public class AttributeGroup {
        public int Id {
            get;
            set;
        }

        public string ReplicationId {
            get;
            set;
        }

        public string GroupDisplayName {
            get;
            set;
        }
        public List<ArticleAttribute> Attributes {
            get;
            set;
        }

        public List<KeyValuePair<int, string>> Translations {
            get;
            set;
        }
    }
}
