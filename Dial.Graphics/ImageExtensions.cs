using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Dial.Graphics
{
    /// <summary>
    /// Conversions between image bytes and images, and the plain RGB form a picture is stored in.
    /// </summary>
    public static class ImageExtensions
    {
        /// <summary>
        /// The stream stays open for the image's lifetime, as GDI+ reads from it lazily.
        /// </summary>
        public static Image ByteToImage(this byte[] data)
        {
            return Image.FromStream(new MemoryStream(data));
        }

        public static byte[] ImageToByte(this Image image, ImageFormat format)
        {
            using (var stream = new MemoryStream())
            {
                image.Save(stream, format);
                return stream.ToArray();
            }
        }

        public static bool IsCMYK(this Image image)
        {
            var flags = (ImageFlags)image.Flags;
            return (flags & (ImageFlags.ColorSpaceCmyk | ImageFlags.ColorSpaceYcck)) != 0;
        }

        /// <summary>
        /// A new 24-bit RGB bitmap of the same size and resolution with the image drawn on it.
        /// </summary>
        public static Image CreateCompliantImage(this Image image)
        {
            var bitmap = new Bitmap(image.Width, image.Height, PixelFormat.Format24bppRgb);
            bitmap.SetResolution(image.HorizontalResolution, image.VerticalResolution);
            using (var canvas = System.Drawing.Graphics.FromImage(bitmap))
            {
                canvas.DrawImage(image, 0, 0, image.Width, image.Height);
            }

            return bitmap;
        }
    }
}
