using System;
using System.Windows.Forms;
using System.IO.Ports;

using Valnelix.Core;
using Valnelix.IO.Network;
using Valnelix.IO.DataTypes;
using Valnelix.Settings;
using Valnelix.IO;
using Valnelix.Debug;

namespace NorlaVan
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // The startup path is set before the arguments are parsed. Debug output is initialised
            // only when debug mode is on after parsing.
            PWApplication.StartupPath = Application.StartupPath;
            PWApplication.ParseCommandArguments(args);

            if (PWSettings.DebugMode)
                Dbg.Init();

            Application.Run(new MainForm());
        }
    }
}
