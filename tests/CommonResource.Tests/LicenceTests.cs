/*
 * Tests the licence startup and serial check. A form runs a real message loop for 3 s after
 * Initialize, to show the check neither closes it nor stops the loop. Assertions then check the
 * config folder, the days-left arithmetic and that Verify accepts only the configured serial.
 */
using System;
using System.IO;
using System.Windows.Forms;
using CommonResource.Utils;
using Xunit;

// Windows Forms runs one message loop at a time here, and the settings tests share Paths.CfgPath.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CommonResource.Tests
{
    public class LicenceTests
    {
        [Fact]
        public void CheckRunsAgainstTheExpiryDateAndKeepsTheFormOpen()
        {
            var form = new Form();
            var closedByTimer = false;
            // A Windows Forms timer ticks on the UI thread. closedByTimer proves the form stayed
            // open the full 3 s and closed only through this handler.
            var timer = new Timer { Interval = 3000 };
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                closedByTimer = true;
                form.Close();
            };
            form.Load += (s, e) => timer.Start();

            WmiExtensions.Initialize();
            Application.Run(form);

            Assert.True(closedByTimer);
            Assert.True(Directory.Exists(Paths.CfgPath));
            // DaysLeft is the whole number of days from today to the expiry date, truncated.
            Assert.Equal((int)(Constants.ExpirationDate.Value.Date - DateTime.Today).TotalDays, Constants.DaysLeft);
        }

        [Fact]
        public void VerifyAcceptsOnlyTheConfiguredSerial()
        {
            Assert.True(WmiExtensions.Verify(Constants.CanonSerials));
            Assert.False(WmiExtensions.Verify("123456789012"));
        }
    }
}
