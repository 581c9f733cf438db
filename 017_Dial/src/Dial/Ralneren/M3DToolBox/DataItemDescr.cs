/*
 * Exposes an M3D descriptor through loosely typed members, mapping object arrays, strings, shorts
 * and collections onto the single wrapped IM3dDescr in _m3DDescr. The transformation, rotate
 * parameters and data item are created lazily on the first write that needs them, and getters
 * return null while they are absent. LoadFile and LoadSafeArray replace _m3DDescr with a fresh
 * descriptor that keeps the old parent, so LEODescr or TextureDescr wrappers obtained before a
 * load still point into the discarded descriptor. Collections are rebuilt as new wrappers on every
 * read, and removal matches on the wrapped object rather than on the wrapper.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using M3DToolBox.Abstract;
using M3DToolBox.Abstract._3DModel;
using M3DToolBox.Abstract.DataItem;
using M3DToolBox.Abstract.RalneRen;
using M3DToolBox.Abstract.MathTypes;
using M3DToolBox.Abstract.Textures;
using M3DToolBox.Impl;
using M3DToolBox.Impl._3DModel;
using M3DToolBox.Impl.DataItem;
using M3DToolBox.Impl.RalneRen;
using M3DToolBox.Impl.LEO;
using M3DToolBox.Impl.MathTypes;
using M3DToolBox.Impl.Textures;
using M3DToolBoxLegacy.Impl.Exceptions;
using M3DToolBoxLegacy.Impl.Utils;

namespace Dial.Ralneren.M3DToolBox
{
    public class DataItemDescr : IDataItemDescr4
    {
        /// <summary>
        /// The only state of this class; every member goes through it, and the load methods swap it
        /// for a new instance.
        /// </summary>
        private IM3dDescr _m3DDescr;
        /// <summary>
        /// Flags cross the interface as shorts; the rotate-parameter setters compare against
        /// ShortTrue, so only 1 means true and any other short, such as -1, reads as false.
        /// </summary>
        private const short ShortTrue = 1;
        private const short ShortFalse = 0;


        /// <summary>
        /// The wrapper stores the given descriptor by reference, so edits made through either
        /// object are visible through both.
        /// </summary>
        public static implicit operator DataItemDescr(M3dDescr m3dDescr) => new DataItemDescr(m3dDescr);

        public DataItemDescr()
        {
            _m3DDescr = new M3dDescr();
        }
        public DataItemDescr(IM3dDescr m3dDescr) 
        { 
            _m3DDescr = m3dDescr;
        }

        /// <summary>
        /// Casts the inner parent to M4dDescr and converts it to M4DDescr; a parent of any other
        /// type makes the cast throw InvalidCastException.
        /// </summary>
        public object Parent => (M4DDescr)(M4dDescr)_m3DDescr.Parent;

        /// <summary>
        /// With no data item an empty collection is returned; otherwise each light emitting object
        /// gets a new LEODescr wrapper on every read, so two reads never yield the same wrapper
        /// instances.
        /// </summary>
        public object LEODescrs => _m3DDescr.DataItem == null
            ? new StaticCollection()
            : new StaticCollection(_m3DDescr.DataItem.Leos.Cast<LightEmittingObject>()
                                .Select(x => (LEODescr)x)
                                .Cast<ILEODescr>()
                                .ToArray());

        /// <summary>
        /// Rebuilt on each read like LEODescrs, so TextureDescr instances from different reads are
        /// distinct objects around the same textures.
        /// </summary>
        public object TextureDescrs => new StaticCollection(_m3DDescr.Textures
            .Select(x => (TextureDescr)(Texture)x)
            .Cast<ITextureDescr>()
            .ToArray());

        public string Name
        {
            get => _m3DDescr.Name;
            set => _m3DDescr.Name = value;
        }

        public object Position
        {
            // Returns a three-element array ordered X, Y, Z, or null while no transformation
            // exists yet.
            get => _m3DDescr.Transformation is null ? null : new object[] {
                _m3DDescr.Transformation.Position.X,
                _m3DDescr.Transformation.Position.Y,
                _m3DDescr.Transformation.Position.Z
            };
            // The first write creates the transformation, so setting Position alone leaves
            // Rotation and Size at whatever a new Transformation holds.
            set => (_m3DDescr.Transformation ??= new Transformation()).Position = new Vector3D(value as object[]);
        }

        public object Rotation
        {
            get => _m3DDescr.Transformation is null ? null : new object[] {
                _m3DDescr.Transformation.Rotation.X,
                _m3DDescr.Transformation.Rotation.Y,
                _m3DDescr.Transformation.Rotation.Z
            };
            set => (_m3DDescr.Transformation ??= new Transformation()).Rotation = new Vector3D(value as object[]);
        }

        public object Size
        {
            get => _m3DDescr.Transformation is null ? null : new object[] {
                _m3DDescr.Transformation.Size.X,
                _m3DDescr.Transformation.Size.Y,
                _m3DDescr.Transformation.Size.Z
            };
            set => (_m3DDescr.Transformation ??= new Transformation()).Size = new Vector3D(value as object[]);
        }

        public object XAxisRotateParams
        {
            // Array layout is [rotatable flag as short, Min, Max, Step, Default]; index 0 of
            // AxisParams is the X axis, 1 the Y axis and 2 the Z axis in the two properties below.
            get => _m3DDescr.RotateParams is null ? null : new object[] {
            _m3DDescr.RotateParams.AxisParams[0].IsRotatable
                ? ShortTrue
                : ShortFalse, _m3DDescr.RotateParams.AxisParams[0].Min,
            _m3DDescr.RotateParams.AxisParams[0].Max,
            _m3DDescr.RotateParams.AxisParams[0].Step,
            _m3DDescr.RotateParams.AxisParams[0].Default};
            set
            {
                // A value that is not an object array is ignored silently and nothing is created.
                if (!(value is object[] objects))
                {
                    return;
                }
                _m3DDescr.RotateParams ??= new UldDataItemRotateParams();
                // The casts unbox, so elements must be exactly a boxed short and four boxed
                // doubles; for example {(short)1, -45.0, 45.0, 5.0, 0.0} works, while an int 45 in
                // place of 45.0 throws InvalidCastException after earlier fields were already
                // written.
                _m3DDescr.RotateParams.AxisParams[0].IsRotatable = (short)objects[0] == ShortTrue?true:false;
                _m3DDescr.RotateParams.AxisParams[0].Min = (double)objects[1];
                _m3DDescr.RotateParams.AxisParams[0].Max = (double)objects[2];
                _m3DDescr.RotateParams.AxisParams[0].Step = (double)objects[3];
                _m3DDescr.RotateParams.AxisParams[0].Default = (double)objects[4];
            }
        }

        public object YAxisRotateParams
        {
            get => _m3DDescr.RotateParams is null ? null : new object[] {
            _m3DDescr.RotateParams.AxisParams[1].IsRotatable
                ? ShortTrue
                : ShortFalse, _m3DDescr.RotateParams.AxisParams[1].Min,
            _m3DDescr.RotateParams.AxisParams[1].Max,
            _m3DDescr.RotateParams.AxisParams[1].Step,
            _m3DDescr.RotateParams.AxisParams[1].Default};
            set
            {
                if (!(value is object[] objects))
                {
                    return;
                }
                _m3DDescr.RotateParams ??= new UldDataItemRotateParams();
                _m3DDescr.RotateParams.AxisParams[1].IsRotatable = (short)objects[0] == ShortTrue ? true : false;
                _m3DDescr.RotateParams.AxisParams[1].Min = (double)objects[1];
                _m3DDescr.RotateParams.AxisParams[1].Max = (double)objects[2];
                _m3DDescr.RotateParams.AxisParams[1].Step = (double)objects[3];
                _m3DDescr.RotateParams.AxisParams[1].Default = (double)objects[4];
            }
        }

        public object ZAxisRotateParams
        {
            get => _m3DDescr.RotateParams is null ? null : new object[] {
            _m3DDescr.RotateParams.AxisParams[2].IsRotatable
                ? ShortTrue
                : ShortFalse, _m3DDescr.RotateParams.AxisParams[2].Min,
            _m3DDescr.RotateParams.AxisParams[2].Max,
            _m3DDescr.RotateParams.AxisParams[2].Step,
            _m3DDescr.RotateParams.AxisParams[2].Default};
            set
            {
                if (!(value is object[] objects))
                {
                    return;
                }
                _m3DDescr.RotateParams ??= new UldDataItemRotateParams();
                _m3DDescr.RotateParams.AxisParams[2].IsRotatable = (short)objects[0] == ShortTrue ? true : false;
                _m3DDescr.RotateParams.AxisParams[2].Min = (double)objects[1];
                _m3DDescr.RotateParams.AxisParams[2].Max = (double)objects[2];
                _m3DDescr.RotateParams.AxisParams[2].Step = (double)objects[3];
                _m3DDescr.RotateParams.AxisParams[2].Default = (double)objects[4];
            }
        }

        /// <summary>
        /// Returns a snapshot array of the attribute names only; use GetAttribute for values.
        /// </summary>
        public object Attributes => ((ICompoundBase)_m3DDescr).Attributes.Keys.ToArray();

        public int GeometryType => (int)_m3DDescr.ModelContainer.Format;

        /// <summary>
        /// Reports false when no rotate parameters have been set.
        /// </summary>
        public bool Rotatable => _m3DDescr.RotateParams?.IsRotatable ?? false;

        /// <summary>
        /// Texture ids are turned into strings with Guid.ToString, the hyphenated 32-hex-digit
        /// form.
        /// </summary>
        public object UsedTextures => GetTextureIds()
            .Select(x => x.ToString())
            .ToArray();

        private IEnumerable<Guid> GetTextureIds() => _m3DDescr.GetTextureIDs();

        public void LoadFile(string fileName)
        {
            // The parent is kept so the replacement descriptor stays attached to the same owner.
            var parent = _m3DDescr.Parent; //save for restore
            _m3DDescr = new M3dDescr(parent);
            try
            {
                // The old descriptor is already discarded, so after a failed load this wrapper
                // holds the new descriptor and not the previous content.
                _m3DDescr.LoadFile(fileName);
            }
            catch (Exception e)
            {
                // Any failure is rethrown as a COMException subtype with the same message and the
                // original as the inner exception.
                throw new WrappedCOMException(e.Message,e);
            }
            
        }

        public void SaveFile(string fileName) => _m3DDescr.SaveFile(fileName);

        /// <summary>
        /// The stored value is cast to string before being returned as object.
        /// </summary>
        public object GetAttribute(string attributeName) => (string)((ICompoundBase)_m3DDescr).Attributes[attributeName];

        /// <summary>
        /// Adds or overwrites, storing value.ToString(), so a null value throws
        /// NullReferenceException and numbers are stored as their text.
        /// </summary>
        public void SetAttribute(string attributeName, object value)
        {
            if (((ICompoundBase)_m3DDescr).Attributes.ContainsKey(attributeName))
            {
                ((ICompoundBase)_m3DDescr).Attributes[attributeName] = value.ToString();
            }
            else
            {
                ((ICompoundBase)_m3DDescr).Attributes.Add(attributeName, value.ToString());
            }
        }
        /// <summary>
        /// Serializes only the model container, not names, attributes, lights or textures, and
        /// returns the raw bytes.
        /// </summary>
        public object SaveVolumeToSafearray()
        {
            using (var stream = new MemoryStream())
            {
                using (var writer = new BinaryWriter(stream))
                {
                    _m3DDescr.ModelContainer.Write(writer);
                    return stream.ToArray();
                }
            }
        }
        
        /// <summary>
        /// The new light emitting object is owned by this descriptor; the data item is created if
        /// missing so the list exists before Add.
        /// </summary>
        public object AddLEODescr()
        {
            var leo = new LightEmittingObject(_m3DDescr);
           (_m3DDescr.DataItem ??= new DataItem()).Leos.Add(leo);
            return (LEODescr)leo;
        }

        /// <summary>
        /// Requires an existing data item, otherwise DataItem is null and the call throws
        /// NullReferenceException.
        /// </summary>
        public void RemoveLEODescrByIndex(int index) => _m3DDescr.DataItem.Leos.RemoveAt(index);
        

        public void RemoveLEODescrByObject(object leoDescr)
        {
            // Removal uses the wrapped Leo, so any wrapper of the same object works, including one
            // from an earlier LEODescrs read.
            LEODescr leoDescr2 = (LEODescr)leoDescr;
            _m3DDescr.DataItem.Leos.Remove(leoDescr2.Leo);
        }
        public object AddTextureDescr()
        {
            var texture = new Texture(_m3DDescr);
            _m3DDescr.Textures.Add(texture);
            return (TextureDescr)texture;
        }

        public void RemoveTextureDescrByIndex(int index)
        {
            _m3DDescr.Textures.RemoveAt(index);
        }

        public void RemoveTextureDescrByObject(object textureDescrs)
        {
            TextureDescr textureDescr = (TextureDescr)textureDescrs;
            _m3DDescr.Textures.Remove(textureDescr.Texture);
        }

        /// <summary>
        /// Same replace-then-load sequence as LoadFile, reading the bytes in data; the ref argument
        /// is never written back.
        /// </summary>
        public void LoadSafeArray(ref object data)
        {
            var parent = _m3DDescr.Parent; //save for restore
            _m3DDescr = new M3dDescr(parent);
            try
            {
                _m3DDescr.LoadFile(data as byte[]);
            }
            catch (Exception e)
            {
                throw new WrappedCOMException(e.Message,e);
            }
        }

        public object SaveSafeArray() => _m3DDescr.SaveToArray();

        public object LeoIDs => _m3DDescr.GetLeoIDs().ToArray();

        public void LoadVolumeFromSafearray(ref object data)
        {
            // The old model container is dropped before parsing, so after a failure the descriptor
            // keeps the new, unfilled container.
            _m3DDescr.ModelContainer = new ModelDataContainer();
            try
            {
                _m3DDescr.ModelContainer.SetModelFile(data as byte[]);
            }
            catch (Exception e)
            {
                throw new WrappedCOMException(e.Message,e);
            }
        }
    }
}
