using System.Drawing;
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

            var resized = image.Resize(256, 144);

            Assert.Equal(25.6f, resized.HorizontalResolution, 3);
            Assert.Equal(25.6f, resized.VerticalResolution, 3);
        }
    }
}
