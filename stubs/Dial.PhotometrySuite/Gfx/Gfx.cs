// Stand-in for the Dial.PhotometrySuite library's graphics layer: the drawn graphic (SVG text or
// encoded raster bytes) and the factory that saves it as bytes.
using System;
using System.Text;
using Dial.PhotometrySuite.Gfx.Interface;

namespace Dial.PhotometrySuite.Gfx.Factory
{
    public enum GfxFormat
    {
        Bitmap,
        Emf,
        Jpeg,
        Svg,
        Png,
        Tiff,
        FormatWrappedSvg,
    }

    public class GfxFactory
    {
        private readonly GfxFormat _format;

        public GfxFactory(GfxFormat format) => _format = format;

        /// <summary>The graphic's bytes: UTF-8 text for SVG, the encoded image otherwise.</summary>
        public byte[] SaveToByteArray(IGfxBitmap bitmap)
            => bitmap is GfxBitmap own && own.Svg == null ? own.Bytes : SaveToByteArray(bitmap.WrappedBitmap);

        /// <summary>The bytes of a wrapped graphic: SVG text for the SVG formats, else Base64 of the image.</summary>
        public byte[] SaveToByteArray(string wrappedBitmap)
            => GfxBitmap.IsSvg(_format) ? Encoding.UTF8.GetBytes(wrappedBitmap) : Convert.FromBase64String(wrappedBitmap);
    }

    internal sealed class GfxBitmap : IGfxBitmap
    {
        private GfxBitmap(string svg, byte[] bytes)
        {
            Svg = svg;
            Bytes = bytes;
        }

        public string WrappedBitmap => Svg ?? Convert.ToBase64String(Bytes);

        internal string Svg { get; }

        internal byte[] Bytes { get; }

        internal static GfxBitmap FromSvg(string svg) => new GfxBitmap(svg, null);

        internal static GfxBitmap FromImage(byte[] bytes) => new GfxBitmap(null, bytes);

        internal static bool IsSvg(GfxFormat format) => format == GfxFormat.Svg || format == GfxFormat.FormatWrappedSvg;

        public void Dispose()
        {
        }
    }
}

namespace Dial.PhotometrySuite.Gfx.Interface
{
    /// <summary>A drawn graphic; WrappedBitmap is the SVG text, or Base64 of the encoded image.</summary>
    public interface IGfxBitmap : IDisposable
    {
        string WrappedBitmap { get; }
    }
}
