/*
 * Tests DrawShape rendering, hit distance, dragging, edge resizing and path repositioning. The
 * rendering tests draw onto fresh white 300×200 bitmaps and compare single pixels or whole images.
 * In the geometry tests the expected numbers follow from each shape's X, Y, Width and Height.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Xunit;

namespace CommonResource.Tests
{
    public class DrawShapeTests
    {
        /// <summary>
        /// Each call makes a new white canvas, so two renders can be compared pixel by pixel.
        /// </summary>
        private static Bitmap Render(Action<Graphics> draw)
        {
            var bitmap = new Bitmap(300, 200);
            using (var g = Graphics.FromImage(bitmap))
            {
                g.Clear(Color.White);
                draw(g);
            }
            return bitmap;
        }

        /// <summary>
        /// Assumes both bitmaps are the same size and compares every pixel exactly.
        /// </summary>
        private static bool SamePixels(Bitmap a, Bitmap b)
        {
            for (var x = 0; x < a.Width; x++)
                for (var y = 0; y < a.Height; y++)
                    if (a.GetPixel(x, y) != b.GetPixel(x, y))
                        return false;
            return true;
        }

        [Fact]
        public void MeasureEllipseLabelsAreaAndPerimeter()
        {
            // "CC" centres the label on the shape.
            var shape = new DrawShape(100, 70, DrawShapeType.MeasureEllipse) { Width = 100, Height = 60, Pen_Width = 1, LabelPos = "CC" };
            // A scale of 0 leaves lengths in pixels, so the label uses "px".
            var drawn = Render(g => shape.Draw(g, 0));

            // The expected picture is a plain ellipse plus the label centred on the shape's
            // centre, (100 + 50, 70 + 30) = (150, 100).
            Bitmap Expected(string perimeter) => Render(g =>
            {
                new DrawShape(100, 70, DrawShapeType.Ellipse) { Width = 100, Height = 60, Pen_Width = 1 }.Draw(g, 0);
                // The area π × 50 × 30 ≈ 4712.4 square pixels.
                g.DrawString(" 4712.4 px²\n" + perimeter, new Font(new FontFamily("Arial"), 36, FontStyle.Regular, GraphicsUnit.Pixel), new SolidBrush(shape.Pen_Color), new PointF(150, 100),
                    new StringFormat { LineAlignment = StringAlignment.Center, Alignment = StringAlignment.Center });
            });

            Assert.True(SamePixels(Expected(" 255.6 px"), drawn));
            // The render must match the 255.6 px perimeter label and differ from a 236.6 px one,
            // which pins the perimeter value the shape prints.
            Assert.False(SamePixels(Expected(" 236.6 px"), drawn));
        }
        [Fact]
        public void RectanglesColourTheirEdgeOrTheirInside()
        {
            var outline = Render(g => new DrawShape(50, 50, DrawShapeType.Rectangle) { Width = 100, Height = 80, Pen_Color = Color.Red }.Draw(g, 0));
            // (50,90) lies on the left edge, while (100,90) is inside and stays white unless the
            // rectangle is filled.
            Assert.Equal(Color.Red.ToArgb(), outline.GetPixel(50, 90).ToArgb());
            Assert.Equal(Color.White.ToArgb(), outline.GetPixel(100, 90).ToArgb());

            var filled = Render(g => new DrawShape(50, 50, DrawShapeType.Rectangle) { Width = 100, Height = 80, Pen_Color = Color.Red, isFilled = true }.Draw(g, 0));
            Assert.Equal(Color.Red.ToArgb(), filled.GetPixel(100, 90).ToArgb());
        }

        [Fact]
        public void TransparencyLowersTheAlpha()
        {
            var bitmap = new Bitmap(100, 100);
            using (var g = Graphics.FromImage(bitmap))
                new DrawShape(10, 10, DrawShapeType.Rectangle) { Width = 50, Height = 50, isFilled = true, Transparency = 50 }.Draw(g, 0);

            // Transparency 50 leaves the fill at alpha 127, about half of 255.
            Assert.Equal(127, bitmap.GetPixel(30, 30).A);
        }

        [Fact]
        public void TableDrawsItsInnerLines()
        {
            // 200 wide over 4 columns puts inner lines at x = 100, 150 and 200; 160 high over 2
            // rows puts one at y = 100. (100,60) and (75,100) lie on lines, while (75,60) is
            // inside a cell.
            var table = Render(g => new DrawShape(50, 20, DrawShapeType.Table) { Width = 200, Height = 160, Pen_Color = Color.Blue, TableColumns = 4, TableRows = 2 }.Draw(g, 0));

            Assert.Equal(Color.Blue.ToArgb(), table.GetPixel(100, 60).ToArgb());
            Assert.Equal(Color.Blue.ToArgb(), table.GetPixel(75, 100).ToArgb());
            Assert.Equal(Color.White.ToArgb(), table.GetPixel(75, 60).ToArgb());
        }

        [Fact]
        public void SelectionFramesTheShape()
        {
            var shape = new DrawShape(50, 50, DrawShapeType.Rectangle) { Width = 100, Height = 80 };

            // DrawSelection marks the edge at (50,90) but leaves the inside at (100,90) untouched.
            var selected = Render(g => DrawShape.DrawSelection(shape, g, 1));

            Assert.NotEqual(Color.White.ToArgb(), selected.GetPixel(50, 90).ToArgb());
            Assert.Equal(Color.White.ToArgb(), selected.GetPixel(100, 90).ToArgb());
        }

        [Fact]
        public void DistanceHitsEdgesInsidesAndClosingEdges()
        {
            var rectangle = new DrawShape(0, 0, DrawShapeType.Rectangle) { Width = 100, Height = 100 };
            // (100,40) lies on the right edge, so the distance is 0. The centre of the unfilled
            // square is 50 from every edge, and filling makes the inside count as 0.
            Assert.Equal(0, rectangle.DistanceFromPoint(new Point(100, 40)));
            Assert.Equal(50, rectangle.DistanceFromPoint(new Point(50, 50)));
            rectangle.isFilled = true;
            Assert.Equal(0, rectangle.DistanceFromPoint(new Point(50, 50)));

            // Centre (100,50) with half-axes 100 and 50: (200,50) and (100,0) lie on the outline,
            // and (100,110) is 10 below its bottom at y = 100.
            var ellipse = new DrawShape(0, 0, DrawShapeType.Ellipse) { Width = 200, Height = 100 };
            Assert.Equal(0, ellipse.DistanceFromPoint(new Point(200, 50)), 1);
            Assert.Equal(0, ellipse.DistanceFromPoint(new Point(100, 0)), 1);
            Assert.Equal(10, ellipse.DistanceFromPoint(new Point(100, 110)), 1);
            Assert.True(ellipse.DistanceFromPoint(new Point(100, 50)) >= 50);

            var points = new List<LineToDraw>
            {
                new LineToDraw { StartX = 0, StartY = 0, EndX = 100, EndY = 0 },
                new LineToDraw { StartX = 100, StartY = 0, EndX = 100, EndY = 100 }
            };
            // Path points are offsets from X,Y, so the segments run (10,10)–(110,10)–(110,110).
            // (60,60) lies on the closing diagonal back to (10,10), which only PathEnclosed
            // counts. For the open path the nearest segment is x = 110, 50 away.
            var enclosed = new DrawShape(10, 10, DrawShapeType.PathEnclosed) { PathPoints = points };
            var open = new DrawShape(10, 10, DrawShapeType.Path) { PathPoints = points };
            Assert.Equal(0, enclosed.DistanceFromPoint(new Point(60, 60)), 3);
            Assert.True(open.DistanceFromPoint(new Point(60, 60)) > 40);

            // MeasureGrid is never hit; its distance is always infinity.
            Assert.Equal(double.PositiveInfinity, new DrawShape(0, 0, DrawShapeType.MeasureGrid) { Width = 100, Height = 100 }.DistanceFromPoint(new Point(0, 0)));
        }

        [Fact]
        public void DragMovesByTheGrabOffset()
        {
            var shape = new DrawShape(10, 10, DrawShapeType.Rectangle) { Width = 50, Height = 50 };

            shape.StartDrag(new Point(15, 17));
            // The grab is 5,7 from (10,10), so dragging the pointer to (25,37) puts X,Y at
            // (20,30).
            shape.Drag(new Point(25, 37));

            Assert.Equal(new Point(20, 30), new Point(shape.X, shape.Y));
            Assert.True(shape.isDragging);
        }

        [Fact]
        public void ResizeKeepsTheGrabOffsetAndTheFarEdge()
        {
            var shape = new DrawShape(10, 10, DrawShapeType.Rectangle) { Width = 100, Height = 50 };
            Assert.False(shape.MouseLeft(new Point(60, 35), 5));
            // With a tolerance of 5, x = 12 is near the left edge at 10, while x = 60 is not.
            Assert.True(shape.MouseLeft(new Point(12, 35), 5));
            shape.isResizeLeft = true;

            // The pointer grabbed 2 inside the left edge, so moving it to x = 2 puts Left at 0
            // while Right stays at 110.
            shape.Resize(new Point(2, 35));

            Assert.Equal(0, shape.Left);
            Assert.Equal(110, shape.Right);
            shape.StopResize();

            Assert.True(shape.MouseRight(new Point(108, 10), 5));
            shape.isResizeRight = true;
            // The grab is 2 inside the right edge at 110, so x = 128 puts Right at 130.
            shape.Resize(new Point(128, 10));

            Assert.Equal(0, shape.Left);
            Assert.Equal(130, shape.Right);
        }

        [Fact]
        public void RepositionMovesTheMinimumOfAFreehandPathIntoXY()
        {
            var shape = new DrawShape(100, 100, DrawShapeType.Path)
            {
                PathPoints = new List<LineToDraw>
                {
                    new LineToDraw { StartX = 0, StartY = 0, EndX = 5, EndY = -3 },
                    new LineToDraw { StartX = 5, StartY = -3, EndX = 25, EndY = 7 }
                }
            };

            // Only end points set the bounds: (5,−3) and (25,7) give X,Y = (105,97) and size
            // 20×10. Every point then shifts by (−5,+3), moving the first start point to (−5,3).
            shape.Reposition();

            Assert.Equal(new Rectangle(105, 97, 20, 10), new Rectangle(shape.X, shape.Y, shape.Width, shape.Height));
            Assert.Equal(new Point(0, 0), new Point(shape.PathPoints[0].EndX, shape.PathPoints[0].EndY));
            Assert.Equal(new Point(-5, 3), new Point(shape.PathPoints[0].StartX, shape.PathPoints[0].StartY));
        }
    }
}
