/*
 * Describes one surface material: colour as RGB and HLS, diffuse reflectance and transmittance
 * percentages, calculation-grid settings, optical bytes and an optional texture GUID string.
 * SetRho and SetBaseColor keep the HLS colour in step with the reflectance by bisecting lightness
 * until the weighted RGB luminance matches. Read and Write share one fixed field order with
 * widened integer and double storage.
 */
using System.Diagnostics;
using M3DToolBox.Abstract._3DModel;
using M3DToolBox.Extensions;

#pragma warning disable ERP008

namespace M3DToolBox.Impl._3DModel;

public class HuddleMaterial : IHuddleMaterial
{
    #region Properties

    public IColorHLS ColorHLS { get; set; }
    public IColor3D BaseColor { get; set; }
    /// <summary>
    /// These percentage bytes are stored as Int32 on disk; SetRho keeps their sum at 100 or below.
    /// </summary>
    public byte DiffReflexion { get; set; }
    public byte DiffTransmission { get; set; }
    public short NumCalcPtsX { get; set; }
    public short NumCalcPtsY { get; set; }
    public float CalcPtsDeltaX { get; set; }
    public float CalcPtsDeltaY { get; set; }
    public bool UseTrueMinMaxMean { get; set; }
    public bool IsLumSurfMat { get; set; }
    public byte Transparency { get; set; }
    public byte Reflection { get; set; }
    public byte Roughness { get; set; }
    public byte MaterialFamily { get; set; }
    public string TextureIdString { get; set; } = string.Empty;

    public Guid TextureId { get; set; }

    #endregion

    /// <summary>
    /// The three weights sum to about 1, so white (1, 1, 1) gives a rho of about 100 in
    /// CalculateRhoFromRGB.
    /// </summary>
    private readonly double[] _rgbEfficiency = [0.212656d, 0.715158d, 0.0721856d];

    #region Constructors

    public HuddleMaterial()
    {
        ColorHLS = new ColorHLS();
        BaseColor = new Color3D();
    }

    #endregion

    /// <summary>
    /// Replaces both colours from a packed value, then derives the HLS values from the new RGB.
    /// </summary>
    public void SetBaseColor(uint newColor)
    {
        BaseColor = new Color3D(newColor);
        ColorHLS = new ColorHLS(BaseColor);
        ColorHLS.RGBtoHLS();
    }

    /// <summary>
    /// Rho is clamped to 0..90, and transmission shrinks if the sum would pass 100. For example,
    /// rho 95 with DiffTransmission 20 becomes 90, and transmission becomes 10.
    /// </summary>
    public void SetRho(int rho)
    {
        if (rho < 0)
        {
            rho = 0;
        }

        if (rho > 90)
        {
            rho = 90;
        }

        if (rho + DiffTransmission > 100)
        {
            DiffTransmission = (byte)(100 - (byte)rho);
        }

        DiffReflexion = (byte)rho;

        UpdateHls();
    }

    /// <summary>
    /// Rebuilds HLS from BaseColor, then tries up to 101 times: set the lightness for reflectance
    /// plus transmission, and if any RGB channel exceeds 0.901, cut saturation by 5%. The attempts
    /// stop when every channel is at or below 0.901; if all 101 are used, the last reduced
    /// saturation remains.
    /// </summary>
    private void UpdateHls()
    {
        var colorHls = new ColorHLS(BaseColor.ToUInt32());
        colorHls.RGBtoHLS();

        ColorHLS = colorHls;

        for (var i = 100; i >= 0; i--)
        {
            // The target is the same on every pass, but the lightness found changes, because
            // saturation was reduced on the previous pass.
            var lightness = CalculateLightnessFromRho(DiffReflexion + DiffTransmission);

            ColorHLS.Lightness = lightness;

            var tempHlcColor = new Color3D(ColorHLS);
            tempHlcColor.HLStoRGB();

            const float MAX_RGB = 0.901f;
            if (tempHlcColor.Red > MAX_RGB ||
                tempHlcColor.Green > MAX_RGB ||
                tempHlcColor.Blue > MAX_RGB)
            {
                ColorHLS.Saturation *= 0.95f;
            }
            else
            {
                return;
            }
        }
    }

    /// <summary>
    /// Rho values of exactly 0 or 100, within 0.0001, map straight to lightness 0 or 1 without
    /// searching.
    /// </summary>
    private double CalculateLightnessFromRho(double rho)
    {
        const double TOLERANCE = 0.0001;

        if (Math.Abs(rho) < TOLERANCE)
        {
            return 0d;
        }

        if (Math.Abs(rho - 100) < TOLERANCE)
        {
            return 1;
        }

        const double MIN = 0;
        const double MAX = 1;
        const int COUNTER = 0;

        return BinarySearchLightness(MIN, MAX, rho, COUNTER);
    }

    /// <summary>
    /// Bisects the lightness range. Each step converts the midpoint to RGB and compares the
    /// resulting rho within 0.001, and the search direction assumes rho rises with lightness. For a
    /// target of 50: try 0.5; if that gives 40, search 0.5..1 next. After 20 levels it returns min.
    /// Each step leaves ColorHLS.Lightness at the midpoint just tried.
    /// </summary>
    private double BinarySearchLightness(double min, double max, double rho, int counter)
    {
        Debug.Assert(min >= 0);
        Debug.Assert(max <= 1);

        var lightness = (min + max) / 2;

        const int MAX_COUNTER = 20;
        if (counter == MAX_COUNTER)
        {
            return min;
        }

        ColorHLS.Lightness = lightness;

        var predRgbColor = new Color3D(ColorHLS);
        predRgbColor.HLStoRGB();

        var predRho = CalculateRhoFromRGB(predRgbColor);

        if (Math.Abs(predRho - rho) < 0.001)
        {
            return lightness;
        }

        return predRho < rho
            ? BinarySearchLightness(lightness, max, rho, ++counter)
            : BinarySearchLightness(min, lightness, rho, ++counter);
    }

    /// <summary>
    /// Weighted luminance scaled to 0..100; pure white gives about 99.99996.
    /// </summary>
    public double CalculateRhoFromRGB(IColor3D color)
    {
        return ((_rgbEfficiency[0] * color.Red) +
                (_rgbEfficiency[1] * color.Green) +
                (_rgbEfficiency[2] * color.Blue)) * 100;
    }

    /// <summary>
    /// Fields come in Write's order. Int32 and double values are narrowed to byte, short or float,
    /// so out-of-range values keep only their low bits or lose precision, in the default unchecked
    /// context.
    /// </summary>
    public void Read(BinaryReader reader)
    {
        BaseColor.Load(reader);

        ColorHLS.Read(reader);

        DiffReflexion = (byte)reader.ReadInt32();
        DiffTransmission = (byte)reader.ReadInt32();

        TextureIdString = reader.ReadUldString();
        NumCalcPtsX = (short)reader.ReadInt32();
        NumCalcPtsY = (short)reader.ReadInt32();
        CalcPtsDeltaX = (float)reader.ReadDouble();
        CalcPtsDeltaY = (float)reader.ReadDouble();
        UseTrueMinMaxMean = reader.ReadBoolean();
        IsLumSurfMat = reader.ReadBoolean();
        Transparency = (byte)reader.ReadInt32();
        Reflection = (byte)reader.ReadInt32();
        Roughness = (byte)reader.ReadInt32();
        MaterialFamily = (byte)reader.ReadInt32();

        // TextureId is derived only from the string, and a malformed string throws from the Guid
        // constructor. An empty string leaves TextureId unchanged, and Write never stores
        // TextureId itself.
        if (!string.IsNullOrEmpty(TextureIdString))
        {
            TextureId = new Guid(TextureIdString);
        }
    }

    public void Write(BinaryWriter writer)
    {
        BaseColor.Write(writer);

        ColorHLS.Write(writer);

        writer.Write((int)DiffReflexion);
        writer.Write((int)DiffTransmission);

        writer.WriteUldString(TextureIdString);
        writer.Write((int)NumCalcPtsX);
        writer.Write((int)NumCalcPtsY);
        writer.Write((double)CalcPtsDeltaX);
        writer.Write((double)CalcPtsDeltaY);
        writer.Write(UseTrueMinMaxMean);
        writer.Write(IsLumSurfMat);
        writer.Write((int)Transparency);
        writer.Write((int)Reflection);
        writer.Write((int)Roughness);
        writer.Write((int)MaterialFamily);
    }
}
