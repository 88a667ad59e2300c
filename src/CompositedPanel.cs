/*
 * A panel that sets the composited extended window style, so the system paints it and its child
 * controls double-buffered, bottom to top.
 */
using System.Windows.Forms;

namespace CommonResource
{
    public class CompositedPanel : Panel
    {
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                cp.ExStyle = cp.ExStyle | 0x02000000; // WS_EX_COMPOSITED 
                return cp;
            }
        }
    }
}
