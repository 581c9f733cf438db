/*
 * Declares texture parameters: base color and rho, length, width and rotation, name and ID,
 * transparency, reflection, roughness and material family, a spectrum and a parameter type. Read
 * takes a 16-bit version, and Write puts the values back.
 */
using M3DToolBox.Abstract.Enums;
using M3DToolBox.Impl.Textures;

namespace M3DToolBox.Abstract.Textures;

public interface ITextureData
{
    int Rho { get; set; }

    uint BaseColor { get; set; }

    double Length { get; set; }

    double Width { get; set; }

    double Rotation { get; set; }

    string Name { get; set; }

    Guid TextureId { get; set; }

    int Transparency { get; set; }

    int Reflection { get; set; }

    int Roughness { get; set; }

    int MaterialFamily { get; set; }

    Spectrum Spectrum { get; set; }

    TextureParamType TextureParamType { get; set; }

    void Read(BinaryReader reader, ushort version);

    void Write(BinaryWriter writer);
}
