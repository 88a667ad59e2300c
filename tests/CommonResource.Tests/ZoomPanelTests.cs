/*
 * Tests how ZoomPanel fits content on Reset, how it clamps zoom between its limits, and how the
 * painted destination rectangle maps screen points back to content coordinates.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace CommonResource.Tests
{
    public class ZoomPanelTests
    {
        [Fact]
        public void ResetFitsTheContentAndSetZoomClamps()
        {
            var panel = new ZoomPanel { Size = new Size(1000, 800) };

            // The fit zoom is 0.5, since 2000x1000 at 0.5 fills the 1000 width exactly. A zoom of
            // 0.8 would make the content 1600 wide.
            panel.Reset(new Size(2000, 1000));

            Assert.Equal(0.5f, panel.Zoom);
            Assert.Equal(0.05f, panel.MinZoom, 5);
            Assert.Equal(16f, panel.MaxZoom);
            // SetZoom clamps 100 down to MaxZoom and 0.001 up to MinZoom.
            panel.SetZoom(100, false);
            Assert.Equal(16f, panel.Zoom);
            panel.SetZoom(0.001f, false);
            Assert.Equal(0.05f, panel.Zoom, 5);
        }

        [Fact]
        public void PaintPlacesTheCentredContentAndPointsMapBack()
        {
            using (var form = new Form { ClientSize = new Size(400, 400) })
            {
                var panel = new ZoomPanel { Dock = DockStyle.Fill };
                form.Controls.Add(panel);
                ContentPaintEventArgs paint = null;
                panel.ContentPaint += (s, e) => paint = e;
                // The form is shown and messages are pumped so that handles and docking layout
                // exist before Reset.
                form.Show();
                Application.DoEvents();

                panel.Reset(new Size(100, 50));
                // Pumping messages again lets the paint triggered by Reset run and raise
                // ContentPaint.
                Application.DoEvents();

                var content = panel.Controls[0].Controls.OfType<OwnerDrawnPanel>().Single();
                var zoom = panel.Zoom;
                Assert.NotNull(paint);
                Assert.Equal(zoom, paint.Zoom);
                Assert.Equal(content.ClientRectangle, paint.ClipRect);
                // The content is scaled by zoom, centred in the inner panel, and each edge is
                // rounded to whole pixels.
                var expected = new Rectangle((int)System.Math.Round((content.Width - 100 * zoom) / 2), (int)System.Math.Round((content.Height - 50 * zoom) / 2), (int)System.Math.Round(100 * zoom), (int)System.Math.Round(50 * zoom));
                Assert.Equal(expected, paint.DstRect);

                // A point 40,20 pixels into DstRect maps back to 40/zoom, 20/zoom in content
                // units, checked to one decimal place.
                var point = panel.PointToContent(content.PointToScreen(new Point(paint.DstRect.X + 40, paint.DstRect.Y + 20)));
                Assert.Equal(40 / zoom, point.X, 1);
                Assert.Equal(20 / zoom, point.Y, 1);
            }
        }
    }
}
