/*
 * Declares an RGB color with version numbers, stored in binary, packable into 32 bits, with an
 * HLS-to-RGB step.
 */
namespace M3DToolBox.Abstract._3DModel;

public interface IColor3D
{
    ushort Major { get; set; }
    ushort Minor { get; set; }

    double Red { get; set; }

    double Green { get; set; }

    double Blue { get; set; }

    void Load(BinaryReader reader);

    void Write(BinaryWriter writer);

    uint ToUInt32();

    void HLStoRGB();
}
