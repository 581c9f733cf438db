/*
 * Holds one texture's parameters and streams them in a fixed order: the parameter type, the name,
 * the id, the surface values, then the spectrum with its own count of values. Write mirrors Read
 * field for field, so the two must change together.
 */
using System;
using System.IO;
using M3DToolBox.Abstract.Enums;
using M3DToolBox.Abstract.Textures;
using M3DToolBox.Extensions;

namespace M3DToolBox.Impl.Textures
{
    /// <summary>
    /// The texture's parameters: a fixed part of 84 bytes, the name, and the spectrum's values
    /// (see MxdSizeCalculator).
    /// </summary>
    public class TextureData : ITextureData
    {
        public int Rho { get; set; }

        public uint BaseColor { get; set; }

        public double Length { get; set; }

        public double Width { get; set; }

        public double Rotation { get; set; }

        public string Name { get; set; } = string.Empty;

        public Guid TextureId { get; set; }

        public int Transparency { get; set; }

        public int Reflection { get; set; }

        public int Roughness { get; set; }

        public int MaterialFamily { get; set; }

        public Spectrum Spectrum { get; set; } = new Spectrum();

        public TextureParamType TextureParamType { get; set; } = TextureParamType.TextureParamMaterial;

        public void Read(BinaryReader reader, ushort version)
        {
            TextureParamType = reader.ReadEnum<TextureParamType>();
            Name = reader.ReadUldString();
            TextureId = reader.ReadGuid();
            Rho = reader.ReadInt32();
            BaseColor = reader.ReadUInt32();
            Length = reader.ReadDouble();
            Width = reader.ReadDouble();
            Rotation = reader.ReadDouble();
            Transparency = reader.ReadInt32();
            Reflection = reader.ReadInt32();
            Roughness = reader.ReadInt32();
            MaterialFamily = reader.ReadInt32();

            // Initializer members are evaluated in the order written, which is the order the
            // stream holds them; FrequencyCount has to be read before the loop that uses it.
            var spectrum = new Spectrum
            {
                SpectrumType = reader.ReadEnum<SpectrumType>(),
                SpectrumColorTemperature = reader.ReadDouble(),
                FrequencyCount = reader.ReadInt32()
            };
            // A count of zero or less reads no values.
            for (int i = 0; i < spectrum.FrequencyCount; i++)
                spectrum.SpectrumData.Add(reader.ReadDouble());
            // Spectrum is replaced only after all its values are read, so a read that throws
            // midway keeps the earlier Spectrum, though the fields above are already overwritten.
            Spectrum = spectrum;
        }

        public void Write(BinaryWriter writer)
        {
            writer.WriteEnum(TextureParamType);
            writer.WriteUldString(Name);
            writer.WriteGuid(TextureId);
            writer.Write(Rho);
            writer.Write(BaseColor);
            writer.Write(Length);
            writer.Write(Width);
            writer.Write(Rotation);
            writer.Write(Transparency);
            writer.Write(Reflection);
            writer.Write(Roughness);
            writer.Write(MaterialFamily);

            // The number of values written is the number held, whatever FrequencyCount says.
            writer.WriteEnum(Spectrum.SpectrumType);
            writer.Write(Spectrum.SpectrumColorTemperature);
            // After a round trip FrequencyCount equals the list length: a spectrum with
            // FrequencyCount 5 and three values writes 3, and reading it back sets FrequencyCount
            // to 3.
            writer.Write(Spectrum.SpectrumData.Count);
            for (int i = 0; i < Spectrum.SpectrumData.Count; i++)
                writer.Write(Spectrum.SpectrumData[i]);
        }
    }
}
