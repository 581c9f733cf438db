/*
 * Declares a surface material with HLS and base RGB colors, diffuse reflection and transmission, a
 * calculation-point grid with its spacing, surface traits, and a texture ID kept both as a Guid
 * and as a string. It sets its base color from a packed value, sets or computes rho, and reads and
 * writes binary.
 */
namespace M3DToolBox.Abstract._3DModel;

public interface IHuddleMaterial
{
    IColorHLS ColorHLS { get; set; }

    IColor3D BaseColor { get; set; }

    byte DiffReflexion { get; set; }

    byte DiffTransmission { get; set; }

    short NumCalcPtsX { get; set; }

    short NumCalcPtsY { get; set; }

    float CalcPtsDeltaX { get; set; }

    float CalcPtsDeltaY { get; set; }

    bool UseTrueMinMaxMean { get; set; }

    bool IsLumSurfMat { get; set; }

    byte Transparency { get; set; }

    byte Reflection { get; set; }

    byte Roughness { get; set; }

    byte MaterialFamily { get; set; }

    Guid TextureId { get; set; }

    string TextureIdString { get; set; }

    void SetBaseColor(uint newColor);

    void SetRho(int rho);

    double CalculateRhoFromRGB(IColor3D color);

    void Read(BinaryReader reader);

    void Write(BinaryWriter writer);
}
