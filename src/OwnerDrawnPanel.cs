/*
 * A composited panel that suppresses background erasing, leaving its paint handler to fill the
 * whole client area.
 */
using System.Windows.Forms;

namespace CommonResource
{
    public class OwnerDrawnPanel : CompositedPanel
    {
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // Dont allow the background to paint, we will do that
        }
    }
}
