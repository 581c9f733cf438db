/*
 * Represents a numbered, named list of attributes with a Saved flag that any assignment to Name or
 * Attributes clears.
 */
using System.Collections.Generic;

namespace Structure.LumSearchDataAccess.DataStructure {
    public class AttributeTemplate {
        public AttributeTemplate(int id) {
            Id = id;
            _attributes = new List<ArticleAttribute>();
        }

        public int Id {
            get;
            private set;
        }
        
        private List<ArticleAttribute> _attributes;
        public List<ArticleAttribute> Attributes {
            get {
                return _attributes;
            }
            // Replacing the list clears Saved, but adding to or removing from the current list
            // does not.
            set {
                _attributes = value;
                Saved = false;
            }
        }

        private string _name;
        public string Name {
            get {
                return _name;
            }
            set {
                _name = value;
                Saved = false;
            }
        }

        /// <summary>
        /// False after construction and set true only by callers. The Name and Attributes setters
        /// reset it even when given the same value.
        /// </summary>
        public bool Saved {
            get;
            set;
        }
    }
}
