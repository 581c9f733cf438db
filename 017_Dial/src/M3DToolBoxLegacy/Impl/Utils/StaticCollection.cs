/*
 * An ArrayList that holds a copy of the elements it was given and adds an object-keyed indexer.
 * Refresh is not supported and throws.
 */
using System;
using System.Collections;

namespace M3DToolBoxLegacy.Impl.Utils
{
    public class StaticCollection : ArrayList,Dial.Ralneren.M3DToolBox.IStaticCollection
    {

        public StaticCollection() : base()
        {



        }
        public StaticCollection(ICollection collection) : base(collection)
        {

            

        }

        public void Refresh()
        {
           throw new NotSupportedException();
        }

        public object this[object index]
        {
            // The index is unboxed to int, so a boxed short or long throws InvalidCastException
            // instead of being converted.
            get => base[(int)index];
        }
    }
}
