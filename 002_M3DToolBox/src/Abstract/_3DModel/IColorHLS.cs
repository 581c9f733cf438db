/*
 * Declares a hue, lightness and saturation color with version numbers and a flag, stored in
 * binary, with an RGB-to-HLS step.
 */
namespace M3DToolBox.Abstract._3DModel;

public interface IColorHLS
{
    ushort Major { get; set; }

    ushort Minor { get; set; }

    bool Dummy { get; set; }

    double Hue { get; set; }

    double Lightness { get; set; }

    double Saturation { get; set; }

    void Read(BinaryReader reader);

    void Write(BinaryWriter writer);

    void RGBtoHLS();
}
