/*
 * Carries one mouse event on drawn content: the button, the click count, a fractional position,
 * the wheel delta, and the paint state in force when the event happened, so handlers can map the
 * point through the zoomed view.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CommonResource
{
    public class ContentMouseEventArgs : EventArgs
    {
        public MouseButtons Button { get; }

        public int Clicks { get; }

        public PointF Point { get; }

        public int Delta { get; }

        public ContentPaintEventArgs Paint { get; }

        public ContentMouseEventArgs(MouseButtons button, int clicks, PointF point, int delta, ContentPaintEventArgs paint)
        {
            Button = button;
            Clicks = clicks;
            Point = point;
            Delta = delta;
            Paint = paint;
        }
    }

    public delegate void ContentMouseEventHandler(object sender, ContentMouseEventArgs e);
}
