/*
 * Covers how ShapeList saves and reloads its shapes, the correction applied to arrows when they
 * are loaded, the empty result for a missing or unreadable file, and how Clone handles the
 * selected shape. Every test instance gets its own file path built from a new GUID, and Dispose
 * deletes that file, so no test reads another test's data.
 */
using System;
using System.IO;
using System.Linq;
using CommonResource.Utils;
using Xunit;

namespace CommonResource.Tests
{
    public class ShapeListTests : IDisposable
    {
        /// <summary>
        /// AnnotationsPath turns a unique temporary image name into the path that Save and Load
        /// use.
        /// </summary>
        private readonly string _file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".jpg").AnnotationsPath();

        /// <summary>
        /// File.Delete raises no error when the file is absent, so a test that never writes the
        /// file still disposes without error.
        /// </summary>
        public void Dispose() => File.Delete(_file);

        [Fact]
        public void SaveThenLoadRoundTripsTheShapesWithTheGrid()
        {
            var list = new ShapeList
            {
                new DrawShape(10, 20, DrawShapeType.MeasureLine) { Width = 30, Height = 40, isSelected = true, UnitOfMeas = "cm" },
                new DrawShape(5, 6, DrawShapeType.Text) { Text = "note" }
            };

            // The grid shape is given to Save apart from the list, and it comes back as the last
            // element of the loaded list.
            list.Save(_file, new DrawShape(0, 0, DrawShapeType.MeasureGrid) { GridWidth = 25 });
            var loaded = ShapeList.Load(_file);

            Assert.Equal(new[] { DrawShapeType.MeasureLine, DrawShapeType.Text, DrawShapeType.MeasureGrid }, loaded.Select(s => s.Shape_Type).ToArray());
            Assert.Equal("10;20|30x40|cm", $"{loaded[0].X};{loaded[0].Y}|{loaded[0].Width}x{loaded[0].Height}|{loaded[0].UnitOfMeas}");
            Assert.Equal("note", loaded[1].Text);
            Assert.Equal(25, loaded[2].GridWidth);
            // The first shape was saved with isSelected set to true, yet every loaded shape is
            // unselected, so the selection flag is not restored.
            Assert.All(loaded, s => Assert.False(s.isSelected));
        }

        [Fact]
        public void LegacyArrowsAreFlippedOnLoad()
        {
            new ShapeList
            {
                // The ArrowPos value decides the correction on load. With TR, X becomes 10 + 30 =
                // 40 and Width becomes -30. With BR, both axes flip: 40;60 with size -30x-40. With
                // no ArrowPos, the arrow is left unchanged.
                new DrawShape(10, 20, DrawShapeType.Arrow) { Width = 30, Height = 40, ArrowPos = "TR" },
                new DrawShape(10, 20, DrawShapeType.Arrow) { Width = 30, Height = 40, ArrowPos = "BR" },
                new DrawShape(10, 20, DrawShapeType.Arrow) { Width = 30, Height = 40 }
            }.Save(_file, null);

            var loaded = ShapeList.Load(_file);

            Assert.Equal("40;20|-30x40", $"{loaded[0].X};{loaded[0].Y}|{loaded[0].Width}x{loaded[0].Height}");
            Assert.Equal("40;60|-30x-40", $"{loaded[1].X};{loaded[1].Y}|{loaded[1].Width}x{loaded[1].Height}");
            Assert.Equal("10;20|30x40", $"{loaded[2].X};{loaded[2].Y}|{loaded[2].Width}x{loaded[2].Height}");
        }

        [Fact]
        public void MissingOrCorruptFileLoadsEmpty()
        {
            // Nothing has been written yet, so this checks the missing-file case first.
            Assert.Empty(ShapeList.Load(_file));

            File.WriteAllText(_file, "not a shape list");

            Assert.Empty(ShapeList.Load(_file));
        }

        [Fact]
        public void CloneMapsTheSelectedShapeToTheCopy()
        {
            var list = new ShapeList { new DrawShape(1, 1, DrawShapeType.Rectangle), new DrawShape(2, 2, DrawShapeType.Ellipse) };
            list.SelectedShape = list[1];

            // The clone's SelectedShape must point to the copy at the same index, not to the
            // original shape.
            var clone = list.Clone();

            Assert.Same(clone[1], clone.SelectedShape);
            Assert.NotSame(list[1], clone[1]);
            Assert.Equal(DrawShapeType.Ellipse, clone.SelectedShape.Shape_Type);
        }
    }
}
