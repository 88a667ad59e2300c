using System;
using System.Drawing;
using Xunit;

namespace CommonResource.Tests
{
    public class DrawShapeTests
    {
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
            var drawn = Render(g => shape.Draw(g, 0));

            Bitmap Expected(string perimeter) => Render(g =>
            {
                new DrawShape(100, 70, DrawShapeType.Ellipse) { Width = 100, Height = 60, Pen_Width = 1 }.Draw(g, 0);
                g.DrawString(" 4712.4 px²\n" + perimeter, new Font(new FontFamily("Arial"), 36, FontStyle.Regular, GraphicsUnit.Pixel), new SolidBrush(shape.Pen_Color), new PointF(150, 100),
                    new StringFormat { LineAlignment = StringAlignment.Center, Alignment = StringAlignment.Center });
            });

            Assert.True(SamePixels(Expected(" 255.6 px"), drawn));
            Assert.False(SamePixels(Expected(" 236.6 px"), drawn));
        }
    }
}
