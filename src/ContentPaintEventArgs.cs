/*
 * A mutable set of paint state for zoomed content: the Graphics, the zoom factor, the content
 * size, and the source, destination and clip rectangles, handed to ContentPaintEventHandler
 * subscribers.
 */
using System.Drawing;

namespace CommonResource
{
    public class ContentPaintEventArgs
    {
        public Graphics Graphics { get; set; }

        public float Zoom { get; set; }

        public Size ContentSize { get; set; }

        public Rectangle DstRect { get; set; }

        public RectangleF DstRectF { get; set; }

        public RectangleF SrcRectF { get; set; }

        public Rectangle ClipRect { get; set; }
    }

    public delegate void ContentPaintEventHandler(object sender, ContentPaintEventArgs e);
}
