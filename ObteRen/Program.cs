/*
 * Runs the update wizard. It installs handlers for unhandled errors, shows a splash, and registers
 * the process. It then records how the source program was started and stops the source, the web
 * server, the configuration wizard and any program that has the database open. After MainForm
 * closes, it unregisters and may restart the source. TerminateWithException is the shared
 * fatal-error path for both error handlers.
 */
using System;
using System.Threading;
using System.Windows.Forms;

using Valnelix.Core;
using Valnelix.UI.Forms;
using Valnelix.Settings;
using Valnelix.UI;
using Valnelix.Util;
using PWUI = Valnelix.UI.Util;

namespace ObteRen
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            PWApplication.StartupPath = Application.StartupPath;
            PWApplication.ParseCommandArguments(args);
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);
            // Must be called before any window is created.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);

            // MainForm_Load kills the splash.
            SplashForm.Create("{Update Wizard}", PWSettings.ApplicationVersion, PWSettings.ApplicationBuildDateUTC);

            // When registration fails, the splash is killed here, because MainForm, whose load
            // would kill it, is never created.
            if (!PWApplication.RegisterOrShow())
            {
                SplashForm.Kill();
                return;
            }

            // Start info of the source is read before it is stopped, so it can be started again
            // when the wizard was told to restart it.
            PWApplication.StarterInfo = PWProcess.GetStartInfo(PWApplication.SourceId);

            // The update needs the stick and the database for itself.
            PWApplication.StopApplication(PWApplication.SourceId, "ValnelixSource", new PWApplication.StringMessageCallBack(SplashForm.UpdateText));
            PWApplication.StopApplication(PWApplication.WebserverId, "ValnelixServer", new PWApplication.StringMessageCallBack(SplashForm.UpdateText));
            PWApplication.StopApplication(PWApplication.ConfigWizId, "ValdeTorurationWizard", new PWApplication.StringMessageCallBack(SplashForm.UpdateText));
            // Runs after the named programs are stopped, so any remaining holder of the database
            // file is stopped as well.
            PWApplication.StopApplicationsWithDatabase(PWSettings.DatabasePath);

            // Blocks until the main form closes, so the restart logic below runs only after the
            // wizard has finished.
            Application.Run(new MainForm());

            PWApplication.Unregister();
            // PreparationPage sets RestartProg when the source is to be restarted.
            if ((UpdateWizardData.AutoRestartSource || UpdateWizardData.AutoRestartSourceAfterPreparation) && PWApplication.GetRegistration(PWApplication.SourceId) == null)
            {
                // Saved start info takes precedence, so the source comes back the way it was
                // running before; RestartProg is used only when none was captured.
                if (PWApplication.StarterInfo != null)
                {
                    PWProcess.StartProgram(PWApplication.StarterInfo);
                }
                else if (PWSettings.RestartProg != null)
                {
                    PWApplication.StartProgram(new System.IO.FileInfo(PWSettings.RestartProg), PWSettings.DatabasePath, PWSettings.ApplicationPath);
                }
            }
        }

        /// <summary>
        /// Called from both error handlers. It shuts down the libraries, offers to send a crash
        /// report, and then exits the application.
        /// </summary>
        private static void TerminateWithException(Exception ex)
        {
            // Both exception handlers can fire; shutting down can throw again.
            if (_busyTerminating)
                return;
            _busyTerminating = true;

            try
            {
                // Shutdown failures are swallowed so the user still gets the error prompt.
                try
                {
                    PWUI.Exit();
                    PWCore.Exit();
                    PWThread.StopAll();
                }
                catch { }

                if (ex != null)
                {
                    string prompt = PWTranslate.F("{Fatal error: {0}\nSend debug info?}", ex.Message);
                    // Any answer other than No sends the report.
                    if (PWMessageBox.Show(MainForm.MainInstance, prompt, MessageBoxButtons.YesNo, MessageBoxIcon.Error) != DialogResult.No)
                    {
                        PWPortal.SendCrashReport(ex);
                    }
                }
                else
                {
                    PWMessageBox.Show(MainForm.MainInstance, "{Fatal error.}", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            finally
            {
                // Runs even if showing the message throws, so the application still exits.
                try
                {
                    Application.Exit();
                }
                catch { }
            }
        }

        static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            TerminateWithException(e.Exception);
        }

        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject need not be an Exception; passing null then leads to the generic
            // message.
            TerminateWithException(e.ExceptionObject is Exception ? (Exception)e.ExceptionObject : null);
        }

        /// <summary>
        /// Set once and never cleared, so the termination path runs at most once per process.
        /// </summary>
        private static bool _busyTerminating;
    }
}
