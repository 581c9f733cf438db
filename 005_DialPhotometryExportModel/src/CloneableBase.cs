/*
 * Base for self-typed clones: subclasses write only the typed Clone, and the untyped
 * ICloneable.Clone forwards to it.
 */
using Dial.PhotometryExport.Model.Abstractions;
using System;

namespace Dial.PhotometryExport.Model
{
    public abstract class CloneableBase<T> : ICloneable<T> where T : CloneableBase<T>
    {
        public abstract T Clone();

        object? ICloneable.Clone()
        {
            return Clone();
        }
    }
}
