/*
 * Exposes a whole M3D document through loosely typed members: its name, light emitting objects,
 * textures, previews, attributes, model volume and data-item size. All reads and writes go through
 * the M3dDescr field, which LoadFile, ImportFile and both LoadSafeArray overloads replace with a
 * fresh descriptor that keeps the previous parent. Child objects are handed out as new wrappers on
 * each read and removed by the object they wrap. The implicit conversion from M3dDescr is what
 * LEODescr.Parent uses to return its owner.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using M3DToolBox.Abstract;
using M3DToolBox.Abstract.Previews;
using M3DToolBox.Impl;
using M3DToolBox.Impl._3DModel;
using M3DToolBox.Impl.DataItem;
using M3DToolBox.Impl.LEO;
using M3DToolBox.Impl.MathTypes;
using M3DToolBox.Impl.Previews;
using M3DToolBox.Impl.Textures;
using M3DToolBoxLegacy.Impl.Exceptions;
using M3DToolBoxLegacy.Impl.Utils;

namespace Dial.Ralneren.M3DToolBox
{
    public class M3DDescr : IM3DDescr5
    {
        /// <summary>
        /// Internal and reassigned by every load, so code holding this reference across a load
        /// keeps the discarded descriptor.
        /// </summary>
        internal IM3dDescr M3dDescr;
        public static implicit operator M3DDescr(M3dDescr m3dDescr) => new M3DDescr(m3dDescr);

        public M3DDescr()
        {
            M3dDescr = new M3dDescr();
        }
        private M3DDescr(IM3dDescr m3DDescr)
        {
            M3dDescr = m3DDescr;
        }

        public string Name
        {
            get => M3dDescr.Name;
            set => M3dDescr.Name = value;
        }

        /// <summary>
        /// A missing data item yields an empty collection through the null-conditional chain.
        /// </summary>
        public object LEODescrs => new StaticCollection(
            M3dDescr.DataItem?.Leos.Cast<LightEmittingObject>()
                .Select(x => (LEODescr)x)
                .Cast<ILEODescr>()
                .ToArray() ?? Array.Empty<ILEODescr>());

        public object TextureDescrs => new StaticCollection(M3dDescr.Textures.Select(x => (TextureDescr)(Texture)x).
            Cast<ITextureDescr>().ToArray());

        /// <summary>
        /// Each preview becomes a new PreviewDescr on every read.
        /// </summary>
        public object Previews => new StaticCollection(((IPreviewsBase)M3dDescr).Previews.Select(x => (PreviewDescr)(Preview)x).Cast<IPreview>().ToArray());

        public int Version => ((ICompoundBase)M3dDescr).GetVersion();

        public object Size
        {
            // Size here lives on the data item, not on a transformation, and reads null until a
            // data item exists.
            get => M3dDescr.DataItem is null ? null : new object[] {
            M3dDescr.DataItem.Size.X,
            M3dDescr.DataItem.Size.Y,
            M3dDescr.DataItem.Size.Z
        };

            set
            {
                var m3D = M3dDescr;
                // Creates the data item on first write so the size has a place to go.
                var dataItem = m3D.DataItem ?? (m3D.DataItem = new DataItem());
                dataItem.Size = new Vector3D(value as object[]);
            }
        }

        public object Attributes => ((ICompoundBase)M3dDescr).Attributes.Keys.ToArray();

        public int GeometryType => (int)M3dDescr.ModelContainer.Format;

        public object UsedTextures => GetTextureIds()
            .Select(x => x.ToString())
            .ToArray();

        private IEnumerable<Guid> GetTextureIds() => M3dDescr.GetTextureIDs();
        
        public void LoadFile(string filename)
        {
            var parent = M3dDescr.Parent; //save for restore
            M3dDescr = new M3dDescr(parent);
            try
            {
                M3dDescr.LoadFile(filename);
            }
            catch (Exception e)
            {
                throw new WrappedCOMException(e.Message, e);
            }
        }

        public void SaveFile(string filename) => M3dDescr.SaveFile(filename);

        /// <summary>
        /// Unlike the data-item wrapper, a missing name returns null instead of indexing the
        /// dictionary.
        /// </summary>
        public object GetAttribute(string attributeName) => ((ICompoundBase)M3dDescr).Attributes.TryGetValue(attributeName, out string value) ? value : (object)null;
        
        /// <summary>
        /// Adds or overwrites with value.ToString(); a null value throws NullReferenceException,
        /// and the ref argument is not written back.
        /// </summary>
        public void SetAttribute(string attributeName, ref object value)
        {
            if (((ICompoundBase)M3dDescr).Attributes.ContainsKey(attributeName))
            {
                ((ICompoundBase)M3dDescr).Attributes[attributeName] = value.ToString();
            }
            else
            {
                ((ICompoundBase)M3dDescr).Attributes.Add(attributeName, value.ToString());
            }
        }
        /// <summary>
        /// Writes only the model container to a memory stream and returns its bytes.
        /// </summary>
        public object SaveVolumeToSafearray()
        {
            using (var stream = new MemoryStream())
            {
                using (var writer = new BinaryWriter(stream))
                {
                    M3dDescr.ModelContainer.Write(writer);
                    return stream.ToArray();
                }
            }
        }
        
        public object AddLEODescr ()
        {
            var leo = new LightEmittingObject(M3dDescr);
            (M3dDescr.DataItem ?? (M3dDescr.DataItem = new DataItem())).Leos.Add(leo);
            return (LEODescr)leo;
        }
        /// <summary>
        /// Needs an existing data item; without one DataItem is null and this throws.
        /// </summary>
        public void RemoveLEODescrByIndex(int index) => M3dDescr.DataItem.Leos.RemoveAt(index);
        
        
        /// <summary>
        /// Matches on the wrapped Leo, so any wrapper around the same light removes it.
        /// </summary>
        public void RemoveLEODescrByObject(object leoDescr) => M3dDescr.DataItem.Leos.Remove(((LEODescr)leoDescr).Leo);
        

        public object AddTextureDescr()
        {
            var texture = new Texture(M3dDescr);
            M3dDescr.Textures.Add(texture);
            return (TextureDescr)texture;
        }
        public void RemoveTextureDescrByIndex(int index) => M3dDescr.Textures.RemoveAt(index);


        public void RemoveTextureDescrByObject(object textureDescr) => M3dDescr.Textures.Remove(((TextureDescr)textureDescr).Texture);

        public object AddPreview()
        {
            // Unlike lights and textures, the preview is created without a reference to this
            // descriptor.
            var preview = new Preview();

            ((IPreviewsBase)M3dDescr).Previews.Add(preview);
            return (PreviewDescr)preview;
        }

        public void RemovePreviewByIndex(int index) => ((IPreviewsBase)M3dDescr).Previews.RemoveAt(index);


        public void RemovePreviewByObject(object preview) => ((IPreviewsBase)M3dDescr).Previews.Remove(((PreviewDescr)preview).Preview);


        /// <summary>
        /// Runs the same sequence as LoadFile, replacing the descriptor and wrapping any failure.
        /// </summary>
        public void ImportFile(string filename)
        {
            var parent = M3dDescr.Parent; //save for restore
            M3dDescr = new M3dDescr(parent);
            try
            {
                M3dDescr.LoadFile(filename);
            }
            catch (Exception e)
            {
                throw new WrappedCOMException(e.Message, e);
            }
        }

        public void LoadSafeArray(ref object data)
        {
            var parent = M3dDescr.Parent; //save for restore
            M3dDescr = new M3dDescr(parent);
            try
            {
                // The data is expected as a byte array; after a failure the descriptor has already
                // been replaced.
                M3dDescr.LoadFile(data as byte[]);
            }
            catch (Exception e)
            {
                throw new WrappedCOMException(e.Message, e);
            }
        }

        /// <summary>
        /// Typed overload of the same load for callers that already hold a byte array.
        /// </summary>
        public void LoadSafeArray(byte[] data)
        {
            var parent = M3dDescr.Parent; //save for restore
            M3dDescr = new M3dDescr(parent);
            try
            {
                M3dDescr.LoadFile(data);
            }
            catch (Exception e)
            {
                throw new WrappedCOMException(e.Message, e);
            }
        }
        public object SaveSafeArray() => M3dDescr.SaveToArray();


        public object LeoIDs => M3dDescr.GetLeoIDs().ToArray();

        public void LoadVolumeFromSafearray(ref object data)
        {
            // The previous container is dropped first, so a failed parse leaves an empty new one
            // in place.
            M3dDescr.ModelContainer = new ModelDataContainer();
            try
            {
                M3dDescr.ModelContainer.SetModelFile(data as byte[]);
            }
            catch (Exception e)
            {
                throw new WrappedCOMException(e.Message, e);
            }
        }

        /// <summary>
        /// Non-ref overload with identical behavior for callers that cannot pass by reference.
        /// </summary>
        public void LoadVolumeFromSafearray(object data)
        {
            M3dDescr.ModelContainer = new ModelDataContainer();
            try
            {
                M3dDescr.ModelContainer.SetModelFile(data as byte[]);
            }
            catch (Exception e)
            {
                throw new WrappedCOMException(e.Message, e);
            }
        }

        public void ChangeColor(uint oldColor, uint newColor) => M3dDescr.ChangeColor(oldColor, newColor);
    }
    /// <summary>
    /// Adds no members; it only gives the M3DDescr behavior under this name.
    /// </summary>
    [Obsolete("This class is deprecated; Please remove M3DToolBoxLegacy from your project and use M3DToolBox instead!")]
    public class M3DDescrClass : M3DDescr
    {
    }
}
