/*
 * Adds a Clone that returns T, hiding the object-returning ICloneable.Clone.
 */
using System;

namespace Dial.PhotometryExport.Model.Abstractions;

public interface ICloneable<T> : ICloneable
{
    new T Clone();
}
