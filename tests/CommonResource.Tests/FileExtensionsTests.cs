/*
 * Tests file naming, moving and side-file paths. Each test gets a fresh GUID folder under the temp
 * path, which Dispose deletes with everything in it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CommonResource.Utils;
using Xunit;

namespace CommonResource.Tests
{
    public class FileExtensionsTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public FileExtensionsTests() => _dir.EnsureDirectory();

        public void Dispose() => Directory.Delete(_dir, true);

        [Fact]
        public void NextFileNameSkipsNumbersTakenUnderAnyExtension()
        {
            File.WriteAllText(Path.Combine(_dir, "a_b_01.jpg"), "");
            File.WriteAllText(Path.Combine(_dir, "a_b_02.png"), "");

            // "a/b" becomes the prefix "a_b". Numbers 01 and 02 are both taken because .jpg and
            // .png are in the extension set, so the next name is a_b_03, in two digits.
            Assert.Equal("a_b_03", FileExtensions.GetNextFileName(_dir, "a/b", new HashSet<string> { ".jpg", ".png" }));
        }

        [Fact]
        public void MoveOntoAnExistingFileFailsAndKeepsBoth()
        {
            var src = Path.Combine(_dir, "src.jpg");
            var dst = Path.Combine(_dir, "dst.jpg");
            File.WriteAllText(src, "src");
            File.WriteAllText(dst, "dst");

            // A move onto an existing file returns false and overwrites neither file.
            Assert.False(src.TryMoveFile(dst));

            Assert.Equal("src", File.ReadAllText(src));
            Assert.Equal("dst", File.ReadAllText(dst));
        }

        [Fact]
        public void SideFilesAppendTheirSuffixToTheImagePath()
        {
            // Each side file is the full image path plus its own ".pcamN" suffix.
            Assert.Equal("a.jpg.pcam1", "a.jpg".OriginalPath());
            Assert.Equal("a.jpg.pcam2", "a.jpg".ThumbnailPath());
            Assert.Equal("a.jpg.pcam3", "a.jpg".ScalePath());
            Assert.Equal("a.jpg.pcam4", "a.jpg".AnnotationsPath());
        }
    }
}
