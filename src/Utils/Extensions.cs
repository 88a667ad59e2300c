/*
 * Formats byte counts for display, and shows errors to the user after logging them with log4net.
 */
using System;
using System.Windows.Forms;
using log4net;

namespace CommonResource.Utils
{
    public static class Extensions
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(Extensions));
        private static readonly string[] SizeNames = { "B", "KB", "MB", "GB", "TB" };


        /// <summary>
        /// Divides by 1024 until the value is below 1024 or the unit reaches TB. For example, 1536
        /// gives "1.5 KB" and 5 gives "5 B".
        /// </summary>
        public static string ToFileSizeString(this long fileSize)
        {
            var i = 0;
            double size = fileSize;
            while (size >= 1024 && i < SizeNames.Length - 1)
            {
                i++;
                size /= 1024;
            }
            return string.Format("{0:0.##} {1}", size, SizeNames[i]);
        }

        /// <summary>
        /// A null message becomes "Error occurred" and a null exception shows "Unknown Error". The
        /// error is logged before the dialog blocks.
        /// </summary>
        public static void ShowError(this IWin32Window owner, Exception ex, string message = null)
        {
            _log.Error(message ?? "Error occurred", ex);
            MessageBox.Show(owner, (message ?? "Error occurred") + ":" + Environment.NewLine + (ex?.Message ?? "Unknown Error"), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
