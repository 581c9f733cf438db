using System;
using System.Collections.Generic;

namespace Structure
{
    /// <summary>
    /// Sorting orders items by their geometry's SortNo only; the emitter list plays no part in the
    /// comparison.
    /// </summary>
    [Serializable]
    public class DataItem: IComparable<DataItem>
    {
        private List<LEO> m_LEOList = new List<LEO>();
        private Geometry m_Geo;

        public List<LEO> LEOList
        {
            get { return m_LEOList; }
            set { m_LEOList = value; }
        }

        public Geometry Geo
        {
            get { return m_Geo; }
            set { m_Geo = value; }
        }

        /// <summary>
        /// Compare Method, necessary for Sorting
        /// </summary>
        /// <param name="other">The DataItem to compare</param>
        /// <returns>Int value indicating whether this instance precedes, follows, or appears in the same position in the sort order as the specified DataItem.</returns>
        public int CompareTo(DataItem other)
        {
            int i;
            try
            {
                // Any exception, such as a null Geo here or in other, or a null other, makes the
                // two items compare as equal (0) instead of failing the sort.
                i = Geo.SortNo;
                i = i.CompareTo(other.Geo.SortNo);
            }
            catch
            {
                i = 0;
            }

            return i;
        }
    }
}
