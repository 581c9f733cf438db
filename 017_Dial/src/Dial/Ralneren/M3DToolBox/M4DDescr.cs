using M3DToolBox.Abstract;
using M3DToolBox.Impl;

namespace Dial.Ralneren.M3DToolBox
{
    /// <summary>
    /// Thin wrapper over a package (M4D), the parent of a DataItemDescr.
    /// </summary>
    public class M4DDescr
    {
        internal readonly IM4dDescr M4dDescr;

        private M4DDescr(IM4dDescr m4dDescr)
        {
            M4dDescr = m4dDescr;
        }

        public static implicit operator M4DDescr(M4dDescr m4dDescr) => new M4DDescr(m4dDescr);
    }
}
