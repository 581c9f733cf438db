using M3DToolBox.Abstract._3DModel;
using M3DToolBox.Constants;

namespace M3DToolBox.Impl._3DModel;

/// <summary>
/// An RGB colour with components from 0 to 1, written as its version (two ushorts) and three
/// doubles. As one uint it is packed 0x00BBGGRR, red in the lowest byte.
/// </summary>
public class Color3D : IColor3D
{
    #region Properties

    public ushort Major { get; set; } = ConstantValues.Dx4Major;
    public ushort Minor { get; set; } = ConstantValues.Dx4Minor;

    public double Red { get; set; }
    public double Green { get; set; }
    public double Blue { get; set; }

    #endregion

    /// <summary>
    /// The colour HLStoRGB converts from.
    /// </summary>
    private readonly IColorHLS _hls;

    #region Constructors

    public Color3D()
    {
    }

    public Color3D(uint color)
    {
        Red = (color & 0xFF) / ConstantValues.DByteMax;
        Green = ((color >> ConstantValues.LengthOf1Byte) & 0xFF) / ConstantValues.DByteMax;
        Blue = ((color >> ConstantValues.LengthOf2Bytes) & 0xFF) / ConstantValues.DByteMax;
    }

    public Color3D(IColorHLS hls)
    {
        _hls = hls;
    }

    #endregion

    public void Load(BinaryReader reader)
    {
        Major = reader.ReadUInt16();
        Minor = reader.ReadUInt16();
        Red = reader.ReadDouble();
        Green = reader.ReadDouble();
        Blue = reader.ReadDouble();
    }

    public void Write(BinaryWriter writer)
    {
        writer.Write(Major);
        writer.Write(Minor);
        writer.Write(Red);
        writer.Write(Green);
        writer.Write(Blue);
    }

    public uint ToUInt32()
    {
        return ToByte(Red) |
               (ToByte(Green) << ConstantValues.LengthOf1Byte) |
               (ToByte(Blue) << ConstantValues.LengthOf2Bytes);
    }

    private static uint ToByte(double value) => (uint)Math.Round(value * ConstantValues.DByteMax);

    /// <summary>
    /// Sets Red, Green and Blue from the HLS colour given to the constructor (hue in degrees,
    /// lightness and saturation from 0 to 1).
    /// </summary>
    public void HLStoRGB()
    {
        var lightness = _hls.Lightness;
        var saturation = _hls.Saturation;

        if (saturation < ConstantValues.DEpsilon)
        {
            Red = Green = Blue = lightness;
            return;
        }

        var m2 = lightness <= 0.5
            ? lightness * (1 + saturation)
            : lightness + saturation - (lightness * saturation);
        var m1 = (2 * lightness) - m2;

        Red = HueToValue(m1, m2, _hls.Hue + 120);
        Green = HueToValue(m1, m2, _hls.Hue);
        Blue = HueToValue(m1, m2, _hls.Hue - 120);
    }

    private static double HueToValue(double m1, double m2, double hue)
    {
        hue %= 360;
        if (hue < 0)
        {
            hue += 360;
        }

        if (hue < 60)
        {
            return m1 + ((m2 - m1) * hue / 60);
        }

        if (hue < 180)
        {
            return m2;
        }

        if (hue < 240)
        {
            return m1 + ((m2 - m1) * (240 - hue) / 60);
        }

        return m1;
    }
}
