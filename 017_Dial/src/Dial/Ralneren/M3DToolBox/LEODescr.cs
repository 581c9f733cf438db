/*
 * Wraps one light emitting object so its transformation, 2D shape, name and rotation flag can be
 * read and written as plain object arrays, ints and bools. The Leo field is the shared link:
 * DataItemDescr and M3DDescr remove lights by comparing against it, so wrappers are
 * interchangeable as long as they wrap the same object.
 */
using System;
using M3DToolBox.Abstract;
using M3DToolBox.Abstract.LEO;
using M3DToolBox.Impl;
using M3DToolBox.Impl.LEO;
using M3DToolBox.Impl.MathTypes;
using M3DToolBox.Abstract.Enums;

namespace Dial.Ralneren.M3DToolBox
{
    public class LEODescr : ILEODescr
    {
        /// <summary>
        /// Internal so the owning descriptors can remove the underlying object; the reference never
        /// changes after construction.
        /// </summary>
        internal readonly ILightEmittingObject Leo;
        public LEODescr()
        {
            Leo = new LightEmittingObject();
        }

        private LEODescr(ILightEmittingObject leo)
        {
            Leo = leo;
        }

        public static implicit operator LEODescr(LightEmittingObject leo) => new LEODescr(leo);

        /// <summary>
        /// Requires Leo to be a LightEmittingObject whose parent is an M3dDescr; the result is a
        /// new M3DDescr wrapper on each call.
        /// </summary>
        public object Parent => (M3DDescr)(M3dDescr)((LightEmittingObject)Leo).Parent;
        public object Position
        {
            get
            {
                // Dereferences Transformation without a null check, unlike the data-item wrapper,
                // so a light must already have a transformation.
                return new object[]
                {
                    Leo.Transformation.Position.X,
                    Leo.Transformation.Position.Y,
                    Leo.Transformation.Position.Z
                };
            }
            set => Leo.Transformation.Position = new Vector3D(value as object[]);
        }
        public object Rotation
        {
            get
            {
                return new object[]
                {
                    Leo.Transformation.Rotation.X,
                    Leo.Transformation.Rotation.Y,
                    Leo.Transformation.Rotation.Z
                };
            }
            set => Leo.Transformation.Rotation = new Vector3D(value as object[]);
        }
        public object Size
        {
            get
            {
                return new object[]
                {
                    Leo.Transformation.Size.X,
                    Leo.Transformation.Size.Y,
                    Leo.Transformation.Size.Z
                };
            }
            set => Leo.Transformation.Size = new Vector3D(value as object[]);
        }
        public int Shape2D
        {
            get => (int)Leo.Shape2D;
            // Casting an int to an enum never checks range, so any int is stored even if no
            // Shape2D member has that value.
            set => Leo.Shape2D = (Shape2D)value;

        }
        public string Name
        {
            get => Leo.Name;
            set => Leo.Name = value;
        }
        public bool UseRotation
        {
            get => Leo.UseRotationInM3D;
            set => Leo.UseRotationInM3D = value;
        }
        /// <summary>
        /// double.Epsilon is the smallest positive double, so any non-zero component counts; a
        /// rotation of (0, 0, 1e-10) gives true.
        /// </summary>
        public bool HasRotation =>
            Math.Abs(Leo.Transformation.Rotation.X) > double.Epsilon ||
            Math.Abs(Leo.Transformation.Rotation.Y) > double.Epsilon ||
            Math.Abs(Leo.Transformation.Rotation.Z) > double.Epsilon;
       
    }
}
