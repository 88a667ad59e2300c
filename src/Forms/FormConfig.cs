/*
 * Dialog for editing a RenlaDexConfiguration's saved-image format, JPEG quality and header-label
 * option. The constructor copies the config values into the controls, OK writes them back and
 * closes with an OK result, and Cancel closes without touching the config. An ImageQuality of 0
 * stands for PNG, and a positive value is a JPEG quality percentage.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using CommonResource.Utils;

namespace CommonResource.Forms
{
    public class FormConfig : Form
    {
        readonly RenlaDexConfiguration _config;

        private IContainer components;
        private Panel panel1;
        private Panel panel3;
        private Panel panel4;
        private Button btnOK;
        private Button btnCancel;
        public CheckBox cbHeaderLabel;
        public RadioButton rbJpeg;
        private Label label2;
        public RadioButton rbPng;
        private Label label3;
        public ComboBox cbJpegQuality;
        private Panel panel5;

        public FormConfig(RenlaDexConfiguration config)
        {
            _config = config;

            InitializeComponent();

            // Only a positive quality selects JPEG, which also enables the quality list through
            // rbJpeg_CheckedChanged.
            rbJpeg.Checked = config.ImageQuality > 0;
            // A quality with no matching entry, such as 75, falls back to "90%".
            cbJpegQuality.SelectedItem = cbJpegQuality.Items.OfType<string>().FirstOrDefault(s => s == $"{config.ImageQuality}%") ?? "90%";
            cbHeaderLabel.Checked = config.SetLabel;
        }

        protected override void OnActivated(EventArgs e)
        {
            Icon = Owner?.Icon;
            base.OnActivated(e);
        }

        private void btnDone_Click(object sender, EventArgs e)
        {
            _config.SetLabel = cbHeaderLabel.Checked;
            // PNG stores 0; JPEG strips the percent sign, so "85%" becomes 85.
            _config.ImageQuality = rbPng.Checked ? 0 :int.Parse(cbJpegQuality.SelectedItem.ToString().Replace("%", ""));
            DialogResult = DialogResult.OK;
            Close();
        }
        private void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }
        private void rbJpeg_CheckedChanged(object sender, EventArgs e)
        {
            // The quality list and its label are usable only while JPEG is chosen.
            cbJpegQuality.Enabled = label3.Enabled = rbJpeg.Checked;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            var textColor = Color.FromArgb(15, 56, 96);
            var buttonColor = Color.FromArgb(64, 126, 201);

            panel1 = new Panel();
            panel4 = new Panel();
            btnCancel = new Button();
            btnOK = new Button();
            panel3 = new Panel();
            panel5 = new Panel();
            rbPng = new RadioButton();
            rbJpeg = new RadioButton();
            label3 = new Label();
            cbJpegQuality = new ComboBox();
            label2 = new Label();
            cbHeaderLabel = new CheckBox();
            panel1.SuspendLayout();
            panel4.SuspendLayout();
            panel3.SuspendLayout();
            panel5.SuspendLayout();
            SuspendLayout();

            // panel1
            panel1.BackColor = Color.Transparent;
            panel1.BorderStyle = BorderStyle.Fixed3D;
            panel1.Controls.Add(panel4);
            panel1.Controls.Add(panel3);
            panel1.Dock = DockStyle.Fill;
            panel1.Location = new Point(0, 0);
            panel1.Name = "panel1";
            panel1.Size = new Size(372, 257);
            panel1.TabIndex = 27;

            // panel4
            panel4.BackColor = Color.Transparent;
            panel4.Controls.Add(btnCancel);
            panel4.Controls.Add(btnOK);
            panel4.Dock = DockStyle.Fill;
            panel4.Location = new Point(0, 179);
            panel4.Name = "panel4";
            panel4.Size = new Size(368, 74);
            panel4.TabIndex = 33;

            // btnCancel
            btnCancel.BackColor = buttonColor;
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.FlatStyle = FlatStyle.Flat;
            btnCancel.Font = new Font("Microsoft Sans Serif", 10f, FontStyle.Bold, GraphicsUnit.Point, 0);
            btnCancel.ForeColor = Color.White;
            btnCancel.Location = new Point(188, 16);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(120, 43);
            btnCancel.TabIndex = 32;
            btnCancel.Text = "Cancel";
            btnCancel.UseVisualStyleBackColor = false;
            btnCancel.Click += btnCancel_Click;

            // btnOK
            btnOK.BackColor = buttonColor;
            btnOK.DialogResult = DialogResult.Cancel;
            btnOK.FlatStyle = FlatStyle.Flat;
            btnOK.Font = new Font("Microsoft Sans Serif", 10f, FontStyle.Bold, GraphicsUnit.Point, 0);
            btnOK.ForeColor = Color.White;
            btnOK.Location = new Point(62, 16);
            btnOK.Name = "btnOK";
            btnOK.Size = new Size(120, 43);
            btnOK.TabIndex = 31;
            btnOK.Text = "OK";
            btnOK.UseVisualStyleBackColor = false;
            btnOK.Click += btnDone_Click;

            // panel3
            panel3.BackColor = Color.Transparent;
            panel3.BackgroundImageLayout = ImageLayout.Stretch;
            panel3.Controls.Add(panel5);
            panel3.Controls.Add(label2);
            panel3.Controls.Add(cbHeaderLabel);
            panel3.Dock = DockStyle.Top;
            panel3.Location = new Point(0, 0);
            panel3.Name = "panel3";
            panel3.Size = new Size(368, 179);
            panel3.TabIndex = 32;

            // panel5
            panel5.Controls.Add(rbPng);
            panel5.Controls.Add(rbJpeg);
            panel5.Controls.Add(label3);
            panel5.Controls.Add(cbJpegQuality);
            panel5.Location = new Point(70, 54);
            panel5.Name = "panel5";
            panel5.Size = new Size(230, 51);
            panel5.TabIndex = 117;

            // rbPng
            rbPng.AutoSize = true;
            rbPng.Checked = true;
            rbPng.Font = new Font("Microsoft Sans Serif", 10f, FontStyle.Bold);
            rbPng.ForeColor = textColor;
            rbPng.Location = new Point(0, 0);
            rbPng.Name = "rbPng";
            rbPng.Size = new Size(219, 21);
            rbPng.TabIndex = 111;
            rbPng.TabStop = true;
            rbPng.Text = "PNG (Lossless, larger file)";
            rbPng.UseVisualStyleBackColor = true;

            // rbJpeg
            rbJpeg.AutoSize = true;
            rbJpeg.Font = new Font("Microsoft Sans Serif", 10f, FontStyle.Bold);
            rbJpeg.ForeColor = textColor;
            rbJpeg.Location = new Point(0, 26);
            rbJpeg.Name = "rbJpeg";
            rbJpeg.Size = new Size(66, 21);
            rbJpeg.TabIndex = 112;
            rbJpeg.Text = "JPEG";
            rbJpeg.UseVisualStyleBackColor = true;
            rbJpeg.CheckedChanged += rbJpeg_CheckedChanged;

            // label3
            label3.AutoSize = true;
            label3.Enabled = false;
            label3.Font = new Font("Microsoft Sans Serif", 10f, FontStyle.Bold);
            label3.ForeColor = textColor;
            label3.Location = new Point(144, 28);
            label3.Name = "label3";
            label3.Size = new Size(59, 17);
            label3.TabIndex = 115;
            label3.Text = "Quality";

            // cbJpegQuality
            cbJpegQuality.DropDownStyle = ComboBoxStyle.DropDownList;
            cbJpegQuality.Enabled = false;
            cbJpegQuality.Font = new Font("Microsoft Sans Serif", 9.75f, FontStyle.Bold, GraphicsUnit.Point, 204);
            cbJpegQuality.FormattingEnabled = true;
            cbJpegQuality.Items.AddRange(new object[] { "100%", "95%", "90%", "85%", "80%", "70%", "60%", "50%", "40%", "30%" });
            cbJpegQuality.Location = new Point(70, 25);
            cbJpegQuality.Name = "cbJpegQuality";
            cbJpegQuality.Size = new Size(68, 24);
            cbJpegQuality.TabIndex = 114;

            // label2
            label2.AutoSize = true;
            label2.Font = new Font("Microsoft Sans Serif", 10f, FontStyle.Bold);
            label2.ForeColor = textColor;
            label2.Location = new Point(46, 34);
            label2.Name = "label2";
            label2.Size = new Size(106, 17);
            label2.TabIndex = 113;
            label2.Text = "Image Format";

            // cbHeaderLabel
            cbHeaderLabel.AutoSize = true;
            cbHeaderLabel.Font = new Font("Microsoft Sans Serif", 10f, FontStyle.Bold, GraphicsUnit.Point, 0);
            cbHeaderLabel.ForeColor = textColor;
            cbHeaderLabel.Location = new Point(49, 128);
            cbHeaderLabel.Name = "cbHeaderLabel";
            cbHeaderLabel.Size = new Size(284, 21);
            cbHeaderLabel.TabIndex = 110;
            cbHeaderLabel.Text = "Use filename prefix as header label";
            cbHeaderLabel.UseVisualStyleBackColor = true;

            // FormConfig
            AcceptButton = btnOK;
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.FromArgb(185, 217, 235);
            BackgroundImage = Properties.Resources.Gradation_Pop_up_BG;
            BackgroundImageLayout = ImageLayout.Stretch;
            CancelButton = btnCancel;
            ClientSize = new Size(372, 257);
            Controls.Add(panel1);
            DoubleBuffered = true;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FormConfig";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "RenlaDex Configuration";
            TopMost = true;

            panel1.ResumeLayout(false);
            panel4.ResumeLayout(false);
            panel3.ResumeLayout(false);
            panel3.PerformLayout();
            panel5.ResumeLayout(false);
            panel5.PerformLayout();
            ResumeLayout(false);
        }
    }
}
