using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using CommonResource.Tools;
using CommonResource.Utils;

namespace CommonResource
{
    public class ContentPaintEventArgs : PaintEventArgs
    {
        public ContentPaintEventArgs(Graphics graphics, Rectangle clipRect, float zoom)
          : base(graphics, clipRect)
        {
            Graphics.ScaleTransform(zoom, zoom);
            // Keeps strokes one device pixel wide under the combined x scale. For example, at zoom
            // 4 the width is 0.25.
            PenWidth = 1f / Graphics.Transform.Elements[0];
            // Truncated to a whole number. Zoom 2 gives 1, and any zoom above 3 gives 0.
            Handle = (int)(3.0 / Graphics.Transform.Elements[0]);
            Graphics.CompositingQuality = CompositingQuality.HighSpeed;
            Graphics.InterpolationMode = InterpolationMode.Bilinear;
            Graphics.PixelOffsetMode = PixelOffsetMode.Half;
        }

        public float PenWidth { get; private set; }

        public float Handle { get; private set; }
    }

    public delegate void ContentPaintEventHandler(object sender, ContentPaintEventArgs e);
}
