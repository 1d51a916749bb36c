/*
 * Starts the configuration wizard once per program id. It opens the database given on the command
 * line, or else the default one, which is created from the template when the file is missing.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Valnelix.Core;
using Valnelix.Settings;
using Valnelix.UI.Forms;
using PWUI = Valnelix.UI.Util;

namespace ValdeTor
{
    static class Program
    {
        /// <summary>
        /// Starts the configuration wizard on the database of the arguments (/db=...), or on the
        /// default database, made from the template when it isn't there yet.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            PWApplication.StartupPath = Application.StartupPath;
            // Parsed before registering, because /id= changes the id that RegisterOrShow checks
            // and /db= changes the database path it records.
            PWApplication.ParseCommandArguments(args);

            // Returns before the try block when another instance is running, so in that case the
            // core is not closed and the program is not unregistered.
            if (!PWApplication.RegisterOrShow())
                return;
            try
            {
                if (PWSettings.DatabasePath == null)
                    PWSettings.DatabasePath = PWApplication.Paths.ApplicationDBFile.FullName;
                if (!File.Exists(PWSettings.DatabasePath))
                    PWApplication.Paths.CreateNewDb(PWSettings.DatabasePath);
                PWUI.Init(null);
                PWCore.Init(false, false);
                PWPortal.Init();
                Application.Run(new MainForm());
            }
            catch (Exception ex)
            {
                // An error during start-up or in the wizard ends the program after this message,
                // and the finally block still runs.
                MessageBox.Show(null, ex.Message, "Valnelix", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                PWCore.Close();
                PWApplication.Unregister();
            }
        }
    }
}
