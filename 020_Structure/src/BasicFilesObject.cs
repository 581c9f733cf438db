using System;
using System.Collections.Generic;

namespace Structure
{
    /// <summary>
    /// A structure node with files linked below it.
    /// </summary>
    [Serializable]
    public class BasicFilesObject : BasicObject
    {
        private List<File> m_Files = new List<File>();

        public List<File> Files
        {
            get { return m_Files; }
            set { m_Files = value; }
        }

        /// <summary>
        /// The files, and the sub nodes of the base.
        /// </summary>
        public override IEnumerable<object> GetSubNodes()
        {
            var subNodes = new List<object>(base.GetSubNodes());
            subNodes.AddRange(Files);
            return subNodes;
        }
    }
}
