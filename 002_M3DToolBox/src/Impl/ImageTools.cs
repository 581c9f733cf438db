/*
 * Computes a reduced size for an image so that its longer side does not exceed a limit. When that
 * changes the size, it resizes the image and re-encodes it to bytes in a given format.
 */
using System;
using System.IO;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats;
using SixLabors.ImageSharp.Processing;

namespace M3DToolBox.Impl
{
    public static class ImageTools
    {
        /// <summary>
        /// Only shrinks: the longer side is clamped to maxSize, the other side is scaled by the
        /// same factor, and both are truncated to int. For 800x400 with maxSize 200 the width is
        /// 200, the factor 0.25 and the height 100; with maxSize 1000 the size stays 800x400.
        /// </summary>
        private static Size CalculateScaling(Image image, int maxSize)
        {
            double imageWidth = image.Width;
            double imageHeight = image.Height;
            double width, height, factor;
            if (imageWidth > imageHeight)
            {
                width = Math.Min(image.Width, maxSize);
                if (width < imageWidth)
                {
                    factor = width / imageWidth;
                    height = imageHeight * factor;
                }
                else
                {
                    height = imageHeight;
                }
            }
            else if (imageWidth == imageHeight)
            {
                width = Math.Min(image.Width, maxSize);
                height = Math.Min(image.Height, maxSize);
            }
            else
            {
                height = Math.Min(image.Height, maxSize);
                if (height < imageHeight)
                {
                    factor = height / imageHeight;
                    width = imageWidth * factor;
                }
                else
                {
                    width = imageWidth;
                }
            }
            return new Size((int)width, (int)height);
        }

        private static byte[] ScalePicture(Image image, Size newSize, IImageFormat format)
        {
            // Mutate resizes the caller's image in place, so the Image passed in is changed after
            // this call.
            image.Mutate(x => x.Resize(newSize));
            using var stream = new MemoryStream();
            image.Save(stream, format);
            return stream.ToArray();
        }

        /// <summary>
        /// Returns null when the computed size equals the current one, meaning no scaled copy is
        /// needed.
        /// </summary>
        internal static byte[]? GetPictureForScaling(Image image, int scaling, IImageFormat format)
        {
            Size newSize = CalculateScaling(image, scaling);
            if (image.Height == newSize.Height && image.Width == newSize.Width)
                return null;
            return ScalePicture(image, newSize, format);
        }
    }
}
