/*
 * Sets up file logging and global error reporting. ConfigureLogger attaches a rolling log4net file
 * appender to the root repository. It then routes Windows Forms thread exceptions, AppDomain
 * unhandled exceptions and unobserved task exceptions to handlers. Each handler logs the exception
 * and shows its message in an error box.
 */
namespace CommonResource
{
    using System;
    using System.Threading.Tasks;
    using System.Windows.Forms;
    using log4net;
    using log4net.Layout;
    using log4net.Appender;
    using log4net.Config;
    using System.Threading;
    using System.Linq;

    public static class LogUtils
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(LogUtils));
        
        /// <summary>
        /// Call this once, before the first window is created: SetUnhandledExceptionMode is refused
        /// after that point, and a second call would subscribe every handler again, so each error
        /// would show twice.
        /// </summary>
        public static void ConfigureLogger(string fileName)
        {
            var layout = new PatternLayout
                         {
                             ConversionPattern = "%date [%thread] [%-5level] %message%newline"
                         };

            layout.ActivateOptions();

            // Logs roll both by date and at 100MB, keeping up to 60 backups. Because the file name
            // is not static and the extension is preserved, the date and roll number go before
            // ".log".
            var appender = new RollingFileAppender
                           {
                               Layout = layout,
                               AppendToFile = true,
                               File = Paths.CfgPath + "\\Logs\\" + fileName + "_.log",
                               RollingStyle = RollingFileAppender.RollingMode.Composite,
                               MaxSizeRollBackups = 60,
                               MaximumFileSize = "100MB",
                               DatePattern = "yyyy-MM-dd",
                               StaticLogFileName = false,
                               PreserveLogFileNameExtension = true,
                           };

            appender.ActivateOptions();

            BasicConfigurator.Configure(LogManager.GetRepository(), appender);

            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            Application.ThreadException += ThreadException;
            AppDomain.CurrentDomain.UnhandledException += UnhandledException;
            TaskScheduler.UnobservedTaskException += TaskException;
        }

        private static void TaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            _log.Error("Unhandled task exception", e.Exception);
            ShowError(e.Exception);
        }

        private static void ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            _log.Error("Unhandled thread exception", e.Exception);
            ShowError(e.Exception);
        }

        private static void UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject need not be an Exception; a non-Exception object gets only a generic
            // box and is not logged.
            if (e.ExceptionObject is Exception ex)
            {
                _log.Error("Unhandled thread exception", ex);
                ShowError(ex);
            }
            else
            {
                MessageBox.Show("An unknown error occurred", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private static void ShowError(Exception ex)
        {
            // The box is owned by the most recently opened form, if any, so it stays in front of
            // the application.
            var form = Application.OpenForms.OfType<Form>().LastOrDefault();

            if (form != null)
                MessageBox.Show(form, "An unexpected error occurred:\r\n" + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            else
                MessageBox.Show("An unexpected error occurred:\r\n" + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
