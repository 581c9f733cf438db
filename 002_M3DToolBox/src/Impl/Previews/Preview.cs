/*
 * Keeps a preview picture as the raw bytes of an image file. Read takes all bytes left in the
 * stream, and Write and ExportFile put those bytes back unchanged. ImportFile sends a file through
 * ReadPicture, which checks that the file loads as an image and may replace it with a scaled copy.
 */
using System.IO;
using M3DToolBox.Abstract;
using M3DToolBox.Abstract.Previews;
using M3DToolBox.Constants;
using M3DToolBox.Exceptions;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats;

namespace M3DToolBox.Impl.Previews
{
    /// <summary>
    /// A preview picture. Its stream, named after Size (the longer side in pixels), holds the
    /// picture file's bytes.
    /// </summary>
    public class Preview : IPreview
    {
        public IPreviewsBase Parent { get; set; }

        public int Size { get; set; } = ConstantValues.DefaultPreviewSize;

        public byte[] Picture { get; set; }

        public Preview(IPreviewsBase parent = null)
        {
            Parent = parent;
        }

        public void Read(BinaryReader reader, int size, IPreviewsBase parent)
        {
            Size = size;
            Parent = parent;
            // Everything from the current position to the stream's end is the picture, so the
            // reader must stand at its first byte.
            Picture = reader.ReadBytes((int)(reader.BaseStream.Length - reader.BaseStream.Position));
        }

        public void Write(BinaryWriter writer) => writer.Write(Picture);

        /// <summary>
        /// Pictures larger than Size are scaled down to it, in their own format.
        /// </summary>
        public void ImportFile(string filename) => Picture = ReadPicture(filename, Size);

        public void ExportFile(string filename) => File.WriteAllBytes(filename, Picture);

        internal static byte[] ReadPicture(string filename, int maxSize)
        {
            var data = File.ReadAllBytes(filename);
            Image image;
            IImageFormat format;
            try
            {
                // Loading checks that the bytes are a picture and finds their format; a format
                // error becomes InvalidImageException with the cause kept inside.
                image = Image.Load(data, out format);
            }
            catch (ImageFormatException e)
            {
                throw new InvalidImageException(ConstantValues.NoImageMessage, e);
            }

            using (image)
            {
                // When GetPictureForScaling returns null, the file's own bytes are kept unchanged;
                // the loaded image is disposed either way.
                return ImageTools.GetPictureForScaling(image, maxSize, format) ?? data;
            }
        }
    }
}
