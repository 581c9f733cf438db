/*
 * Declares a holder of model geometry in a reported format, exposing huddle geometry, which may be
 * null, and SAT text, set from a path, bytes or a huddle object.
 */
using System.Diagnostics.CodeAnalysis;
using M3DToolBox.Abstract.Enums;

namespace M3DToolBox.Abstract._3DModel;

public interface IModelDataContainer
{
    GeometricFileType Format { get; }

    [MaybeNull]
    IHuddleGeometry HuddleGeometry { get; }

    string SatContent { get; }

    void SetModelFile(string path);

    void SetModelFile(byte[] content);

    void SetHuddleGeometry(IHuddleGeometry huddle);

    void Read(Stream reader);

    void Write(BinaryWriter writer);
}
