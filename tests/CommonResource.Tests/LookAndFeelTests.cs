/*
 * Tests the BackgroundGradient helpers and the cursor resource against real controls and bitmaps.
 * The assertions check a brightness comparison, a resulting size or a range of dark pixels, not
 * exact images.
 */
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace CommonResource.Tests
{
    public class LookAndFeelTests
    {
        [Fact]
        public void GradientIsDarkerAtTheTop()
        {
            var panel = new Panel { Size = new Size(40, 100) };

            BackgroundGradient.Set(panel);

            var background = (Bitmap)panel.BackgroundImage;
            // The top row's pixel must be darker than the bottom row's.
            Assert.True(background.GetPixel(20, 0).GetBrightness() < background.GetPixel(20, 99).GetBrightness());
        }

        [Fact]
        public void SelectedButtonImageScalesTheControlFromItsMaximumSize()
        {
            var button = new Button { Size = new Size(30, 30), MaximumSize = new Size(100, 50) };

            BackgroundGradient.SetButtonSelectedImage(button, new Bitmap(10, 10), 800, true);

            // The new size is 80×40, four fifths of MaximumSize, and does not depend on the
            // button's earlier 30×30.
            Assert.Equal(new Size(80, 40), button.Size);
            Assert.NotNull(button.BackgroundImage);
        }

        [Fact]
        public void ComboBoxItemIsDrawn()
        {
            var comboBox = new ComboBox();
            comboBox.Items.Add("WWWW");
            var bitmap = new Bitmap(100, 20);
            using (var g = Graphics.FromImage(bitmap))
                BackgroundGradient.SetComboBox(comboBox, new DrawItemEventArgs(g, new Font("Arial", 12), new Rectangle(0, 0, 100, 20), 0, DrawItemState.None, Color.Black, Color.White));

            var dark = 0;
            for (var x = 0; x < bitmap.Width; x++)
                for (var y = 0; y < bitmap.Height; y++)
                    if (bitmap.GetPixel(x, y).GetBrightness() < 0.5f)
                        dark++;
            // Between 10 and 1000 of the 2000 pixels must be dark, meaning text was drawn without
            // filling the whole area.
            Assert.InRange(dark, 10, 1000);
        }

        [Fact]
        public void EyeDropperCursorLoads()
        {
            Assert.NotNull(RenlaDexCursors.EyeDropperCursor);
        }
    }
}
