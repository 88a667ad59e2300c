using System.Drawing;
using System.Windows.Forms;
using CommonResource.Tools;
using CommonResource.Utils;

namespace CommonResource
{
    public class ContentMouseEventArgs : MouseEventArgs
    {
        /// <summary>
        /// Maps control pixels to content coordinates, truncating toward zero. For example, (250,
        /// 101) at zoom 2 gives (125, 50).
        /// </summary>
        public ContentMouseEventArgs(float zoom, MouseButtons button, int clicks, Point point, int delta)
          : base(button, clicks, (int)((double)point.X / (double)zoom), (int)((double)point.Y / (double)zoom), delta)
        {
        }
    }

    public delegate void ContentMouseEventHandler(object sender, ContentMouseEventArgs e);
}
