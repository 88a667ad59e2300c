/*
 * Drives the real FormConfig dialog through ShowDialog. A callback sets controls on Shown and then
 * clicks the AcceptButton or CancelButton. Assertions then read the shared RenlaDexConfiguration,
 * which is never loaded, so each test starts from its defaults.
 */
using System;
using System.IO;
using System.Windows.Forms;
using CommonResource.Forms;
using CommonResource.Utils;
using Xunit;

namespace CommonResource.Tests
{
    public class FormConfigTests : IDisposable
    {
        private readonly RenlaDexConfiguration _config = new RenlaDexConfiguration();

        public FormConfigTests() => Paths.CfgPath.EnsureDirectory();

        public void Dispose()
        {
            // Waits for the save that the dialog's changes scheduled, then removes its file.
            _config.ScheduleSaving(0).Wait();
            File.Delete(Path.Combine(Paths.CfgPath, "Config3.cfg"));
        }

        private DialogResult Show(Action<FormConfig> choose)
        {
            using (var form = new FormConfig(_config))
            {
                // The callback runs once the dialog is up, so ShowDialog returns the result of
                // whichever button it clicked.
                form.Shown += (s, e) => choose(form);
                return form.ShowDialog();
            }
        }

        [Fact]
        public void OkStoresTheJpegQualityAndTheHeaderLabel()
        {
            var result = Show(form =>
            {
                form.rbJpeg.Checked = true;
                // The "85%" item is stored as the number 85.
                form.cbJpegQuality.SelectedItem = "85%";
                form.cbHeaderLabel.Checked = true;
                form.AcceptButton.PerformClick();
            });

            Assert.Equal(DialogResult.OK, result);
            Assert.Equal(85, _config.ImageQuality);
            Assert.True(_config.SetLabel);
        }

        [Fact]
        public void OkWithPngStoresZeroAndCancelChangesNothing()
        {
            Show(form =>
            {
                // Choosing PNG stores quality 0, the value for which SaveImage writes PNG.
                form.rbPng.Checked = true;
                form.AcceptButton.PerformClick();
            });
            Assert.Equal(0, _config.ImageQuality);

            var result = Show(form =>
            {
                form.rbJpeg.Checked = true;
                form.cbHeaderLabel.Checked = true;
                form.CancelButton.PerformClick();
            });

            Assert.Equal(DialogResult.Cancel, result);
            // Cancel leaves the values from before the dialog: quality 0 from the first dialog and
            // SetLabel still at its default, false.
            Assert.Equal(0, _config.ImageQuality);
            Assert.False(_config.SetLabel);
        }
    }
}
