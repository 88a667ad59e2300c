/*
 * Prepares images for display and storage. AutoRotate reads the EXIF orientation tag and turns the
 * pixels upright in place. Resize letterboxes an image into a fixed canvas while keeping its
 * aspect ratio. SaveImage writes the image as PNG or JPEG. Thumbnail chains AutoRotate and Resize
 * to produce a 256×144 premultiplied-ARGB bitmap, SaveThumbnail writes that as a hidden PNG, and
 * TrySaveThumbnail turns any failure into null.
 */
using System;
using System.Linq;
using System.Text;
using System.Drawing;
using System.Drawing.Imaging;

namespace CommonResource.Utils
{
    public static class BitmapExtensions
    {
        public static readonly Size ThumbnailSize = new Size(256, 144);

        private const int EXIF_ORIENTATION_ID = 0x0112; //274

        public static Image AutoRotate(this Image image)
        {
            if (image.PropertyIdList.Contains(EXIF_ORIENTATION_ID))
            {
                var orientationProperty = image.GetPropertyItem(EXIF_ORIENTATION_ID);
                // The tag's first two bytes are read as an unsigned 16-bit value in the machine's
                // byte order.
                int val = BitConverter.ToUInt16(orientationProperty.Value, 0);
                var rotateFlip = RotateFlipType.RotateNoneFlipNone;

                // Values 3–8 choose the rotation and 2, 4, 5 and 7 add a horizontal flip below.
                // Any other value, including 1, leaves RotateNoneFlipNone, so the image is not
                // touched.
                if (val == 3 || val == 4)
                    rotateFlip = RotateFlipType.Rotate180FlipNone;
                else if (val == 5 || val == 6)
                    rotateFlip = RotateFlipType.Rotate90FlipNone;
                else if (val == 7 || val == 8)
                    rotateFlip = RotateFlipType.Rotate270FlipNone;

                // Or-ing FlipX into the rotation gives the combined member. For example, value 4
                // gives Rotate180FlipNone | RotateNoneFlipX, which is Rotate180FlipX.
                if (val == 2 || val == 4 || val == 5 || val == 7)
                    rotateFlip |= RotateFlipType.RotateNoneFlipX;

                if (rotateFlip != RotateFlipType.RotateNoneFlipNone)
                {
                    image.RotateFlip(rotateFlip);
                    // The pixels are upright now: orientation 1 keeps a later call from turning
                    // them again.
                    orientationProperty.Value = BitConverter.GetBytes((ushort)1);
                    image.SetPropertyItem(orientationProperty);
                }

            }
            return image;
        }

        /// <summary>
        /// AutoRotate changes the caller's image as well. The thumbnail itself is a new bitmap from
        /// Resize.
        /// </summary>
        public static Image Thumbnail(this Image image) => image.AutoRotate().Resize(ThumbnailSize.Width, ThumbnailSize.Height, PixelFormat.Format32bppPArgb);

        public static Image Resize(this Image image, int width, int height, PixelFormat? format = null)
        {
            format = format ?? image.PixelFormat; // preserve original PixelFormat 
            var srcWidth = image.Width;
            var srcHeight = image.Height;
            // The smaller ratio makes the whole source fit. For 1000×1000 into 256×144, scale is
            // 0.144, giving 144×144 drawn at left 56, top 0. The uncovered bands keep the new
            // bitmap's initial pixels.
            var scale = Math.Min(((double)width) / srcWidth, (float)height / srcHeight);
            var scaledWidth = (int)Math.Round(srcWidth * scale);
            var scaledHeight = (int)Math.Round(srcHeight * scale);
            var left = (int)Math.Round(((double)width - scaledWidth) / 2);
            var top = (int)Math.Round(((double)height - srcHeight * scale) / 2);
            var destImage = new Bitmap(width, height, format.Value);
            // Scaling the DPI with the pixels keeps the physical size unchanged, because
            // (pixels·scale)/(dpi·scale) equals pixels/dpi.
            destImage.SetResolution((float)(image.HorizontalResolution * scale), (float)(image.VerticalResolution * scale));

            using (var gr = Graphics.FromImage(destImage))
            {
                gr.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;

                gr.DrawImage(image,
                    new Rectangle(left, top, scaledWidth, scaledHeight),
                    new Rectangle(0, 0, srcWidth, srcHeight),
                    GraphicsUnit.Pixel);
            }
            return destImage;
        }

        public static Image SaveImage(this Image image, string fileName, int imageQuality)
        {
            // A quality of 0 selects PNG. Any other value is passed to the JPEG encoder as its
            // quality setting.
            if (imageQuality == 0)
                image.Save(fileName, ImageFormat.Png);
            else
            {
                // Throws when no installed encoder has the JPEG format id.
                var jpgEncoder = ImageCodecInfo.GetImageEncoders().FirstOrDefault(e => e.FormatID == ImageFormat.Jpeg.Guid)
                    ?? throw new InvalidOperationException("Image encoder was not found");

                using (var encoderParameters = new EncoderParameters(1))
                {
                    encoderParameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, imageQuality);
                    image.Save(fileName, jpgEncoder, encoderParameters);
                }
            }
            return image;
        }

        public static Image SaveThumbnail(this Image image, string fileName)
        {
            // Thumbnails are always written as PNG, because quality 0 is passed. The returned
            // image is the thumbnail, not the source.
            var res = image.Thumbnail().SaveImage(fileName, 0);
            fileName.SetHidden();
            return res;
        }

        /// <summary>
        /// Returns null on any exception, including one from SetHidden after the file was already
        /// written.
        /// </summary>
        public static Image TrySaveThumbnail(this Image image, string fileName)
        {
            try
            {
                return image.SaveThumbnail(fileName);
            }
            catch
            {
                return null;
            }
        }
    }
}
