/*
 * Extends StaticCollection with Append, DeleteByIndex and DeleteByObject, which forward to
 * ArrayList Add, RemoveAt and Remove.
 */
using System.Collections;
using Dial.Ralneren.M3DToolBox;


namespace M3DToolBoxLegacy.Impl.Utils
{
    public class DynamicCollection : StaticCollection,IDynamicCollection
    {

        public DynamicCollection(ICollection collection) : base(collection) { }
        public void Append(object value) => Add(value);

        public void DeleteByIndex(int index) => RemoveAt(index);

        /// <summary>
        /// ArrayList.Remove does nothing when the value is absent; DeleteByIndex throws
        /// ArgumentOutOfRangeException for a bad index.
        /// </summary>
        public void DeleteByObject(object value) => Remove(value);


    }


}
