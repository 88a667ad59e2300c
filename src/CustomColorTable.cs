/*
 * Supplies fixed colors for a ToolStripProfessionalRenderer by overriding ProfessionalColorTable
 * properties, and each getter builds a new Color on every read. The toolstrip gradient begin,
 * middle and end are all the same dark gray, so the strip draws flat. The image margin likewise
 * draws a single light blue. Colors not overridden come from the base table.
 */
using System.Windows.Forms;
using System.Drawing;

namespace CommonResource
{
    public class CustomColorTable : ProfessionalColorTable
    {      
        /// <summary>
        /// The border is white, which stands out against the dark gray strip.
        /// </summary>
        public override Color ToolStripBorder
        {
            get { return System.Drawing.Color.FromArgb(255, 255, 255); }
        }

        /// <summary>
        /// The drop-down background uses the same gray as the strip, so menus and the bar look
        /// continuous.
        /// </summary>
        public override Color ToolStripDropDownBackground
        {
            get { return System.Drawing.Color.FromArgb(75, 79, 84); }
        }

        public override Color ToolStripGradientBegin
        {
            get { return System.Drawing.Color.FromArgb(75, 79, 84); }
        }

        public override Color ToolStripGradientEnd
        {
            get { return System.Drawing.Color.FromArgb(75, 79, 84); }
        }

        public override Color ToolStripGradientMiddle
        {
            get { return System.Drawing.Color.FromArgb(75, 79, 84); }
        }

        /// <summary>
        /// Begin, middle and end share one color, so changing only one of them would bring the
        /// margin gradient back.
        /// </summary>
        public override Color ImageMarginGradientBegin
        {
            get { return System.Drawing.Color.FromArgb(185, 217, 235); }
        }

        public override Color ImageMarginGradientEnd
        {
            get { return System.Drawing.Color.FromArgb(185, 217, 235); }
        }

        public override Color ImageMarginGradientMiddle
        {
            get { return System.Drawing.Color.FromArgb(185, 217, 235); }
        }
    }
}
