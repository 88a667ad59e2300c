/*
 * Tests the bitmap extension methods on small in-memory bitmaps. The exception is AutoRotate,
 * which reads Data/orientation6.jpg from the test output folder. Resolution, letterboxing, EXIF
 * rotation, format choice by quality and thumbnail save failure are each checked against exact
 * sizes, pixels or formats.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using CommonResource.Utils;
using Xunit;

namespace CommonResource.Tests
{
    public class BitmapExtensionsTests
    {
        [Fact]
        public void ResizeScalesTheResolutionWithThePixels()
        {
            var image = new Bitmap(1000, 500);
            image.SetResolution(100, 100);

            // Both resolutions are expected to be 100 × 256 / 1000 = 25.6, the width ratio, even
            // though 144 / 500 would give 28.8 for the height.
            var resized = image.Resize(256, 144);

            Assert.Equal(25.6f, resized.HorizontalResolution, 3);
            Assert.Equal(25.6f, resized.VerticalResolution, 3);
        }
        [Fact]
        public void ThumbnailLetterboxesKeepingTheAspectRatio()
        {
            var image = new Bitmap(1000, 500);
            image.SetResolution(96, 96);
            using (var g = Graphics.FromImage(image))
                g.Clear(Color.Red);

            // A 2:1 image fitted into 256×144 fills 256×128, leaving (144 − 128) / 2 = 8
            // transparent rows above and below. Rows 4 and 139 fall in those bands, while row 72
            // and column 2 fall on the image.
            var thumbnail = (Bitmap)image.Thumbnail();

            Assert.Equal(new Size(256, 144), thumbnail.Size);
            Assert.Equal(0, thumbnail.GetPixel(128, 4).A);
            Assert.Equal(0, thumbnail.GetPixel(128, 139).A);
            Assert.Equal(Color.Red.ToArgb(), thumbnail.GetPixel(128, 72).ToArgb());
            Assert.Equal(Color.Red.ToArgb(), thumbnail.GetPixel(2, 72).ToArgb());
        }

        [Fact]
        public void AutoRotateTurnsAnExifOrientation6Image()
        {
            var image = Image.FromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "orientation6.jpg"));
            Assert.Equal(new Size(40, 20), image.Size);

            image.AutoRotate();
            Assert.Equal(new Size(20, 40), image.Size);

            // A second call leaves the size alone, so the orientation is applied only once to the
            // same image object.
            image.AutoRotate();
            Assert.Equal(new Size(20, 40), image.Size);
        }

        [Fact]
        public void SaveImageWritesPngForQualityZeroElseJpeg()
        {
            var png = Path.GetTempFileName();
            var jpeg = Path.GetTempFileName();
            try
            {
                // SaveImage returns the bitmap so calls chain. Quality 0 writes PNG and any other
                // value JPEG, whatever the file extension.
                new Bitmap(10, 10).SaveImage(png, 0).SaveImage(jpeg, 80);

                Assert.Equal(ImageFormat.Png, Image.FromFile(png).RawFormat);
                Assert.Equal(ImageFormat.Jpeg, Image.FromFile(jpeg).RawFormat);
            }
            finally
            {
                File.Delete(png);
                File.Delete(jpeg);
            }
        }

        [Fact]
        public void TrySaveThumbnailIntoAMissingFolderGivesNull()
        {
            // The GUID folder is never created, so this thumbnail path points into a missing
            // directory.
            var fileName = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "a.jpg").ThumbnailPath();

            var image = new Bitmap(10, 10);
            image.SetResolution(96, 96);

            var saved = Path.GetTempFileName();
            try
            {
                Assert.NotNull(image.TrySaveThumbnail(saved));
            }
            finally
            {
                File.Delete(saved);
            }
            // A save into the missing folder gives null rather than throwing, while the existing
            // temp file above gave a non-null result.
            Assert.Null(image.TrySaveThumbnail(fileName));
        }
    }
}
