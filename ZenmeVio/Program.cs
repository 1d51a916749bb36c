/*
 * Starts the application: installs global exception handlers, shows a splash, lets a single
 * instance through, opens or creates the database and initialises the core. It then runs the main
 * window and afterwards shuts the UI and then the core down. An unhandled exception ends the
 * program through one guarded path that stops everything, offers a crash report and exits.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;

using Valnelix.Core;
using Valnelix.UI.Forms;
using Valnelix.Settings;
using Valnelix.UI;
using Valnelix.Util;
using PWUI = Valnelix.UI.Util;

namespace ZenmeVio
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
			// Sends exceptions on the UI thread to Application_ThreadException instead of the
			// default dialog.
			Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);

			SplashForm.Create("{Energy manager}", PWSettings.ApplicationVersion, PWSettings.ApplicationBuildDateUTC);

			// A second instance ends here.
			if (!PWApplication.RegisterOrShow())
			{
				SplashForm.Kill();
				return;
			}

			try
			{
				// Without /db= the default database of the data folder; a new one from the
				// template when there is none yet.
				if (PWSettings.DatabasePath == null)
				{
					PWSettings.DatabasePath = PWApplication.Paths.ApplicationDBFile.FullName;
				}
				if (!File.Exists(PWSettings.DatabasePath))
				{
					PWApplication.Paths.CreateNewDb(PWSettings.DatabasePath);
				}
				SplashForm.UpdateText("{Opening networks...}");
				PWCore.Init(true, true);
			}
			catch (Exception ex)
			{
				// On failure the registration made by RegisterOrShow is released before returning,
				// so the main window never opens.
				SplashForm.Kill();
				PWMessageBox.Show(null, ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
				PWApplication.Unregister();
				return;
			}

			Application.Run(new MainForm());

			// Closed here, not on Application.ApplicationExit: Mono raises that also when the
			// splash's own message loop ends.
			try
			{
				// Errors while shutting down are ignored so that Unregister still runs.
				PWUI.Exit();
				PWCore.Exit();
			}
			catch
			{
			}
			PWApplication.Unregister();
		}

		private static void TerminateWithException(Exception ex)
		{
			// Both handlers can fire, and shutting down can throw again.
			if (_busyTerminating)
				return;
			// Set before shutdown starts, so a second handler call, or an exception thrown during
			// this method, returns at once.
			_busyTerminating = true;
			try
			{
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
					if (PWMessageBox.Show(MainForm.Instance, prompt, MessageBoxButtons.YesNo, MessageBoxIcon.Error) != DialogResult.No)
					{
						PWPortal.SendCrashReport(ex);
					}
				}
				else
				{
					PWMessageBox.Show(MainForm.Instance, "{Fatal error.}", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
			finally
			{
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
			// ExceptionObject need not be an Exception; then ex is null and only the generic
			// message is shown.
			TerminateWithException(e.ExceptionObject as Exception);
		}

		private static bool _busyTerminating;
	}
}
