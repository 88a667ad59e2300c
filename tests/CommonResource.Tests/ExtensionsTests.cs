/*
 * Checks ToFileSizeString with 1024-based units: 1536 bytes is 1.5 KB, and a whole 1048576 bytes
 * prints as "1 MB" with no decimals.
 */
using CommonResource.Utils;
using Xunit;

namespace CommonResource.Tests
{
    public class ExtensionsTests
    {
        [Fact]
        public void FileSizeKeepsFractionsOfTheUnit()
        {
            Assert.Equal("500 B", 500L.ToFileSizeString());
            Assert.Equal("1.5 KB", 1536L.ToFileSizeString());
            Assert.Equal("1 MB", 1048576L.ToFileSizeString());
        }
    }
}
