using M3DToolBox.Abstract._3DModel;
using M3DToolBox.Constants;

namespace M3DToolBox.Impl._3DModel;

/// <summary>
/// A colour as hue (degrees), lightness and saturation (0 to 1), written as its version (two
/// ushorts), the Dummy flag (one byte) and three doubles.
/// </summary>
public class ColorHLS : IColorHLS
{
    #region Properties

    public ushort Major { get; set; } = ConstantValues.Dx4Major;
    public ushort Minor { get; set; } = ConstantValues.Dx4Minor;
    public bool Dummy { get; set; }

    public double Hue { get; set; }
    public double Lightness { get; set; }
    public double Saturation { get; set; }

    #endregion

    /// <summary>
    /// The colour RGBtoHLS converts from.
    /// </summary>
    private readonly IColor3D _rgb;

    #region Constructors

    public ColorHLS()
    {
    }

    public ColorHLS(IColor3D rgb)
    {
        _rgb = rgb;
    }

    public ColorHLS(uint color) : this(new Color3D(color))
    {
    }

    #endregion

    public void Read(BinaryReader reader)
    {
        Major = reader.ReadUInt16();
        Minor = reader.ReadUInt16();
        Dummy = reader.ReadBoolean();
        Hue = reader.ReadDouble();
        Lightness = reader.ReadDouble();
        Saturation = reader.ReadDouble();
    }

    public void Write(BinaryWriter writer)
    {
        writer.Write(Major);
        writer.Write(Minor);
        writer.Write(Dummy);
        writer.Write(Hue);
        writer.Write(Lightness);
        writer.Write(Saturation);
    }

    /// <summary>
    /// Sets Hue, Lightness and Saturation from the RGB colour given to the constructor.
    /// </summary>
    public void RGBtoHLS()
    {
        var max = Math.Max(_rgb.Red, Math.Max(_rgb.Green, _rgb.Blue));
        var min = Math.Min(_rgb.Red, Math.Min(_rgb.Green, _rgb.Blue));
        var delta = max - min;

        Lightness = (max + min) / 2;

        if (delta < ConstantValues.DEpsilon)
        {
            Hue = 0;
            Saturation = 0;
            return;
        }

        Saturation = Lightness <= 0.5 ? delta / (max + min) : delta / (2 - max - min);

        double hue;
        if (_rgb.Red >= max)
        {
            hue = (_rgb.Green - _rgb.Blue) / delta;
        }
        else if (_rgb.Green >= max)
        {
            hue = 2 + ((_rgb.Blue - _rgb.Red) / delta);
        }
        else
        {
            hue = 4 + ((_rgb.Red - _rgb.Green) / delta);
        }

        hue *= 60;
        Hue = hue < 0 ? hue + 360 : hue;
    }
}
