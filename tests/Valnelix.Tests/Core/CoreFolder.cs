using System;
using System.IO;
using Valnelix.Core;
using Valnelix.Dal;
using Valnelix.Settings;

namespace Valnelix.Tests.Core
{
    /// <summary>
    /// A temp folder for a test, with the programs' folder (bin/, where DB/empty.db3 is built) as
    /// the start path; the database settings are put back on dispose.
    /// </summary>
    internal sealed class CoreFolder : IDisposable
    {
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "valnelix-core-" + Guid.NewGuid().ToString("N"));
        private readonly string _databasePath = PWSettings.DatabasePath;
        private readonly string _applicationPath = PWSettings.ApplicationPath;

        public CoreFolder()
        {
            Directory.CreateDirectory(Dir);
            PWApplication.StartupPath = Path.Combine(Root, "bin");
        }

        public static string Root
        {
            get
            {
                DirectoryInfo d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                while (!System.IO.File.Exists(Path.Combine(d.FullName, "Valnelix.sln"))) d = d.Parent;
                return d.FullName;
            }
        }

        public string File(string name)
        {
            return Path.Combine(Dir, name);
        }

        /// <summary>A new database made from the template, opened through PWCore.</summary>
        public string OpenNewDatabase(string name)
        {
            PWSettings.DatabasePath = PWApplication.Paths.CreateNewDb(File(name));
            PWCore.InitDatabase();
            return PWSettings.DatabasePath;
        }

        public void Dispose()
        {
            PWCore.Close();
            PWSettings.DatabasePath = _databasePath;
            PWSettings.ApplicationPath = _applicationPath;
            try
            {
                Directory.Delete(Dir, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
