/*
 * Builds a fixed-size trial notice entirely in code, with no designer. A centred bold label fills
 * the top 190 pixels with text built from Constants.DaysLeft and Constants.Email. Below it sits an
 * OK button, which is also the AcceptButton. The form cannot be resized, minimised or maximised,
 * stays out of the taskbar and centres on its parent when shown.
 */
using System.Drawing;
using System.Windows.Forms;

namespace CommonResource.Forms
{
    /// <summary>
    /// Tells the user that this copy is a trial, how many days are left and where to write.
    /// </summary>
    public class FormTrial : Form
    {
        public FormTrial()
        {
            var lblMessage = new Label
            {
                BackColor = Color.Transparent,
                Font = new Font("Microsoft Sans Serif", 10f, FontStyle.Bold),
                ForeColor = Color.FromArgb(15, 56, 96),
                Location = new Point(0, 0),
                Size = new Size(372, 190),
                TextAlign = ContentAlignment.MiddleCenter,
                Text = $"This copy of RenlaDex is a trial version.\r\n\r\n{Constants.DaysLeft} day{(Constants.DaysLeft == 1 ? "" : "s")} left.\r\n\r\nTo purchase, write to {Constants.Email}"
            };
            var btnOK = new Button
            {
                BackColor = Color.FromArgb(64, 126, 201),
                DialogResult = DialogResult.OK,
                FlatStyle = FlatStyle.Flat,
                Font = new Font("Microsoft Sans Serif", 10f, FontStyle.Bold, GraphicsUnit.Point, 0),
                ForeColor = Color.White,
                Location = new Point(126, 200),
                Size = new Size(120, 43),
                Text = "OK",
                UseVisualStyleBackColor = false
            };

            // Enter clicks OK, and the button's DialogResult closes the dialog when it is shown
            // modally.
            AcceptButton = btnOK;
            BackColor = Color.FromArgb(185, 217, 235);
            // The background image is stretched over the whole 372×257 client area, behind the
            // label's transparent background.
            BackgroundImage = Properties.Resources.Gradation_Pop_up_BG;
            BackgroundImageLayout = ImageLayout.Stretch;
            ClientSize = new Size(372, 257);
            Controls.Add(btnOK);
            Controls.Add(lblMessage);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "RenlaDex Trial";
        }
    }
}
