/*
 * Paints WinForms controls with vertical two-color gradients. Each method renders a bitmap the
 * size of the control and assigns it as the control's BackgroundImage. Panels, normal buttons and
 * selected buttons each take their colors from a shared pair of static fields. The two
 * button-image methods also draw a picture over the gradient: either centered at its own size, or
 * stretched to a size scaled from the control's MaximumSize, which also resizes the control.
 * SetComboBox is a separate owner-draw routine that renders one combo box item as text.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace CommonResource
{
    public class BackgroundGradient
    {
        /// <summary>
        /// These pairs are mutable statics, so changing one affects every later call anywhere in
        /// the program. The first color of each pair is at the top and the second at the bottom.
        /// </summary>
        public static Color clrPanel1 = Color.FromArgb(150, 150, 150);
        public static Color clrPanel2 = Color.FromArgb(220, 220, 220);

        public static Color clrButton1 = Color.FromArgb(150, 150, 150);
        public static Color clrButton2 = Color.FromArgb(220, 220, 220);

        /// <summary>
        /// Only SetButtonSelectedImage reads this pair.
        /// </summary>
        public static Color clrButtonSelected1 = Color.FromArgb(250, 240, 125);
        public static Color clrButtonSelected2 = Color.FromArgb(250, 240, 50);

        /// <summary>
        /// The bitmap matches the control's size at the moment of the call, so it does not follow
        /// later resizes. Controls with zero width or height are skipped, because Bitmap and
        /// LinearGradientBrush both reject an empty size.
        /// </summary>
        public static void Set(Control control)
        {
            if (control.Width > 0 && control.Height > 0)
            {
                Bitmap b = new Bitmap(control.Width, control.Height);
                Rectangle r = new Rectangle(0, 0, control.Width, control.Height);
                using (Graphics g = Graphics.FromImage(b))
                {
                    using (LinearGradientBrush br = new LinearGradientBrush(r, clrPanel1, clrPanel2, LinearGradientMode.Vertical))
                    {
                        g.FillRectangle(br, r);
                        // The bitmap is not in a using block because the control keeps drawing it
                        // after this method returns.
                        control.BackgroundImage = b;
                    }
                }
            }
        }

        /// <summary>
        /// The normal button gradient goes underneath myImage. The clientHeight argument is used
        /// only when doScale is true.
        /// </summary>
        public static void SetButtonImage(Control control, Bitmap myImage, int clientHeight, bool doScale)
        {
            if (control.Width > 0 && control.Height > 0)
            {
                Bitmap b = new Bitmap(control.Width, control.Height);
                Rectangle r = new Rectangle(0, 0, control.Width, control.Height);
                using (Graphics g = Graphics.FromImage(b))
                {
                    g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixelGridFit;
                    using (LinearGradientBrush br = new LinearGradientBrush(r, clrButton1, clrButton2, LinearGradientMode.Vertical))
                    {
                        g.FillRectangle(br, r);
                        if (doScale)
                        {
                            // Dividing by 1000.0 keeps the fraction. For example, clientHeight 800
                            // gives k = 0.8, so a MaximumSize of 120x60 becomes 96x48, with the
                            // int casts truncating.
                            double k = clientHeight / 1000.0;
                            // If clientHeight is zero or negative, k is not positive, so neither
                            // the control nor the image is touched and only the gradient shows.
                            if (k > 0)
                            {
                                // A MaximumSize height of 0 means no limit, so there is no base
                                // size to scale from and again only the gradient is drawn.
                                if (control.MaximumSize.Height > 0)
                                {
                                    Size s = new Size((int)(control.MaximumSize.Width * k), (int)(control.MaximumSize.Height * k));
                                    // Reusing Location changes only the size. The bitmap b keeps
                                    // the size the control had before this line.
                                    control.Bounds = new Rectangle(control.Location, s);
                                    g.DrawImage(myImage, new Rectangle(0, 0, s.Width, s.Height));
                                }
                            }
                        }
                        else
                        {
                            // The image is centered with integer division. For example, a 100x40
                            // control with a 32x32 image puts the image at (34, 4). An image
                            // larger than the control gets negative offsets and is cut at the
                            // edges.
                            g.DrawImage(myImage, new Rectangle((control.Width - myImage.Width) / 2, (control.Height - myImage.Height) / 2, myImage.Width, myImage.Height));
                        }
                        control.BackgroundImage = b;
                    }
                }
            }
        }

        /// <summary>
        /// Same steps as SetButtonImage but with the selected color pair, so the two methods need
        /// matching changes to keep buttons consistent.
        /// </summary>
        public static void SetButtonSelectedImage(Control control, Bitmap myImage, int clientHeight, bool doScale)
        {
            if (control.Width > 0 && control.Height > 0)
            {
                Bitmap b = new Bitmap(control.Width, control.Height);
                Rectangle r = new Rectangle(0, 0, control.Width, control.Height);
                using (Graphics g = Graphics.FromImage(b))
                {
                    g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixelGridFit;
                    using (LinearGradientBrush br = new LinearGradientBrush(r, clrButtonSelected1, clrButtonSelected2, LinearGradientMode.Vertical))
                    {
                        g.FillRectangle(br, r);
                        if (doScale)
                        {
                            double k = clientHeight / 1000.0;
                            if (k > 0)
                            {
                                if (control.MaximumSize.Height > 0)
                                {
                                    Size s = new Size((int)(control.MaximumSize.Width * k), (int)(control.MaximumSize.Height * k));
                                    control.Bounds = new Rectangle(control.Location, s);
                                    g.DrawImage(myImage, new Rectangle(0, 0, s.Width, s.Height));
                                }
                            }
                        }
                        else
                        {
                            g.DrawImage(myImage, new Rectangle((control.Width - myImage.Width) / 2, (control.Height - myImage.Height) / 2, myImage.Width, myImage.Height));
                        }
                        control.BackgroundImage = b;
                    }
                }
            }
        }

        /// <summary>
        /// Plain button gradient with no image and no resizing.
        /// </summary>
        public static void SetButton(Control control)
        {
            if (control.Width > 0 && control.Height > 0)
            {
                Bitmap b = new Bitmap(control.Width, control.Height);
                Rectangle r = new Rectangle(0, 0, control.Width, control.Height);
                using (Graphics g = Graphics.FromImage(b))
                {
                    using (LinearGradientBrush br = new LinearGradientBrush(r, clrButton1, clrButton2, LinearGradientMode.Vertical))
                    {
                        g.FillRectangle(br, r);
                        control.BackgroundImage = b;
                    }
                }
            }
        }


        /// <summary>
        /// Meant to be called while drawing a ComboBox item. An e.Index of -1 is mapped to 0, so
        /// the first item's text is drawn in that case.
        /// </summary>
        public static void SetComboBox(ComboBox control, DrawItemEventArgs e)
        {
            int index = e.Index >= 0 ? e.Index : 0;
            Brush myBrush = Brushes.Black;
            e.DrawBackground();
            e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
            // With an empty item list index 0 is out of range, so only the background and focus
            // rectangle are drawn.
            if (index < control.Items.Count)
            {
                // The text is drawn black whatever the item state; only DrawBackground reflects
                // selection.
                e.Graphics.DrawString(control.Items[index].ToString(), e.Font, myBrush, e.Bounds, StringFormat.GenericDefault);
            }
            e.DrawFocusRectangle();
        }
    }
}
