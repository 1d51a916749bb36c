using System;
using System.Threading;
using System.Security.Permissions;
using System.Windows.Forms;

using Valnelix.Core;
using Valnelix.UI.Forms;
using Valnelix.Settings;
using Valnelix.UI;
using Valnelix.Util;
using Valnelix.Dal;
using PWUI = Valnelix.UI.Util;

namespace SyteRio
{
   static class Program
   {
      [STAThread]
      [SecurityPermissionAttribute(SecurityAction.Demand, Flags = SecurityPermissionFlag.ControlAppDomain)]
      static void Main(string[] args)
      {
         Application.EnableVisualStyles();
         Application.SetCompatibleTextRenderingDefault(false);
         PWApplication.StartupPath = Application.StartupPath;
         PWApplication.ParseCommandArguments(args); // this gets always executed, even when we restart the application
         AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
         Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);
         // Sends UI-thread exceptions to Application_ThreadException. This must be called before
         // any window is created, or WinForms throws InvalidOperationException.
         Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
         Application.ApplicationExit += new EventHandler(Application_ApplicationExit);

         // Silent mode returns before the splash, registration and stopping of companion programs,
         // so nothing is restarted afterwards.
         if (PWSettings.SilentBackup)
         {
            SilentBackup();
            return;
         }
         SplashForm.Create("{SyteRio}", PWSettings.ApplicationVersion, PWSettings.ApplicationBuildDateUTC);

         // When this returns false, the method ends before any program is stopped.
         if(!PWApplication.RegisterOrShow())
            return;

         // Start info is read before the programs are stopped, so the same program can be started
         // again at the end. It falls back to the webserver when the source has none.
         PWApplication.StarterInfo = PWProcess.GetStartInfo(PWApplication.SourceId);
         if (PWApplication.StarterInfo == null)
            PWApplication.StarterInfo = PWProcess.GetStartInfo(PWApplication.WebserverId);

         PWUI.Init(null); // we don't need icons

         // wait for big applications the prevent from using databases!
         PWApplication.StopApplication(PWApplication.SourceId, "ValnelixSource", new PWApplication.StringMessageCallBack(SplashForm.UpdateText));
         PWApplication.StopApplication(PWApplication.WebserverId, "ValnelixServer", new PWApplication.StringMessageCallBack(SplashForm.UpdateText));
         PWApplication.StopApplication(PWApplication.ConfigWizId, "ValdeTorurationWizard", new PWApplication.StringMessageCallBack(SplashForm.UpdateText));
         PWApplication.StopApplication(PWApplication.UpdateWizId, "ObteRenWizard", new PWApplication.StringMessageCallBack(SplashForm.UpdateText));

         // stop all other applications which have a database open
         PWApplication.StopApplicationsWithDatabase(PWSettings.DatabasePath);

         // Conversion runs without a message loop and reports its own errors.
         if (PWSettings.ToSqLite)
            ConvertToSqLite();
         else
         {
            if (PWSettings.DoImport)
               Application.Run(new ImportForm());
            else
               Application.Run(new MainForm());
         }

         PWApplication.Unregister();
         // Restarts only if neither the source nor the webserver is registered again by now. Saved
         // start info takes precedence over RestartProg.
         if ((PWApplication.GetRegistration(PWApplication.SourceId) == null) && (PWApplication.GetRegistration(PWApplication.WebserverId)==null))
         {
            if (PWApplication.StarterInfo != null)
            {
               PWProcess.StartProgram(PWApplication.StarterInfo);
            }
            else if (PWSettings.RestartProg != null)
            {
               PWApplication.StartProgram(new System.IO.FileInfo(PWSettings.RestartProg), PWSettings.DatabasePath, PWSettings.ApplicationPath);
               Exception ex = PWApplication.LastProcessError;
               if (ex != null)
                  MessageBox.Show(null, "Error restarting application: " + ex.Message, "Valnelix", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
         }
      }

      private static void SilentBackup()
      {
         try
         {
             // if we are starting silentbackup, but we don't have a database set?
             // then try to find and set the default database
             if (PWSettings.DatabasePath == null)
                 PWSettings.DatabasePath = PWApplication.Paths.ApplicationDBFile.FullName; // we will have to do this, otherwise further settings will fail

            PWUI.Init(null); // we don't need icons

            string path = PWBackup.CreateFilename();
            PWCore.CompactDatabase(); // we write to database also when we read, so we can't ensure database will be in correct size. So always compact before backup.
            PWBackup.SaveBackupAndWait(PWSettings.DatabasePath, path);
         }
         catch (Exception)
         {
            // Silent backup shows nothing; any failure just ends the backup.
            return;
         }
      }

      private static void ConvertToSqLite()
      {
         string oldDBPath = null;
         try
         {
            // if we are starting the conversion, but we don't have a database set?
            // then try to find and set the default database
            if (PWSettings.DatabasePath == null)
               PWSettings.DatabasePath = PWApplication.Paths.ApplicationDBFile.FullName; // we will have to do this, otherwise further settings will fail

            PWUI.Init(null); // we don't need icons
            PWCore.InitDatabase(); // we need to access the database set after this call becomes available.

            // An existing SQLite database needs no conversion.
            if(PWDBObject.IsSqlite)
            {
               PWCore.Close();
               return;
            }

            // we know this works, because CompactDatabase is being made obsolete for Sqlite, so it is only used this once, when we are starting the conversion from sql to sqlite
            PWCore.CompactDatabase(); // we write to database also when we read, so we can't ensure database will be in correct size. So always compact before backup.
            PWCore.InitDatabase();

            string expPath = PWApplication.Paths.TempPath + "temp.exp";
            PWValnelix.FullExport(expPath, new PWValnelix.ProgressHandler(PWBackup_onProgress));

            // close database in order to convert to Sqlite
            PWCore.Close();

            oldDBPath = PWSettings.DatabasePath;
            // Swaps the extension: "C:\data\em.mdb" becomes "C:\data\em.db3". A path without '.'
            // makes LastIndexOf return -1, so Substring throws and the catch below reports it.
            string newDBPath = oldDBPath.Substring(0, oldDBPath.LastIndexOf('.')) + ".db3";
            PWFile.Delete(newDBPath);
            // Switched before InitDatabase so the next open uses the new file, while oldDBPath
            // keeps the source for renaming.
            PWSettings.DatabasePath = newDBPath;
            if (!PWFile.Copy(PWApplication.Paths.Root + PWSettings.EmptyDatabaseSubpath, newDBPath))
               throw new PWException("{Could not copy databse template}");

            PWCore.InitDatabase();

            PWValnelix.FullImport(expPath, new PWValnelix.ProgressHandler(PWBackup_onProgress));
            
            // Reached only after the import succeeds, so an earlier failure leaves the original
            // file under its own name.
            PWFile.Move(oldDBPath, oldDBPath + ".old", true);
            oldDBPath = null;
            PWCore.Close();
         }
         catch (Exception ex)
         {
            if (oldDBPath != null)
            {
               try { PWCore.Close(); } catch { }
               PWSettings.DatabasePath = oldDBPath;
            }
            MessageBox.Show(null, "Error during database conversion: " + ex.Message, "Valnelix", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return;
         }
      }

      #region BackupSetup
      private static bool _stop = false;
      private static int _length;
      private static int _progress;
      private static int _pct;

      /// <summary>
      /// Records export/import progress. Returning false, which happens once _stop is set, asks the
      /// operation to stop.
      /// </summary>
      private static bool PWBackup_onProgress(int length, int progress, int pct)
      {
         _progress = progress;
         _length = length;
         _pct = pct;
         return !_stop;
      }
      #endregion

      private static void TerminateWithException(Exception ex)
      {
         // Both exception handlers can fire, and shutdown itself can throw; this flag keeps that
         // from re-entering here.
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
            // Runs even if showing the message throws.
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
         // ExceptionObject need not be an Exception; null then leads to the generic message.
         TerminateWithException(e.ExceptionObject is Exception ? (Exception)e.ExceptionObject : null);
      }

      static void Application_ApplicationExit(object sender, EventArgs e)
      {
         try
         {
            MainForm.Instance.Close();
         }
         catch
         {
         }
         try
         {
            PWUI.Exit();
            PWCore.Exit();

            // A temporary database is removed on exit unless it was saved.
            if (PWSettings.TempDatabase != null && PWSettings.SavedDatabase == null)
            {
               PWFile.Delete(PWSettings.DatabasePath);
            }
         }
         catch
         {
         }
      }

      #region Vars
      private static bool _busyTerminating;
      #endregion
   }
}
