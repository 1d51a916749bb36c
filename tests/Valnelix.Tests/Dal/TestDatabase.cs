using System;
using System.Diagnostics;
using System.IO;
using Valnelix.Dal;
using Xunit;

namespace Valnelix.Tests.Dal
{
    /// <summary>The DAL keeps one open database and static caches: its tests run one at a time.</summary>
    [CollectionDefinition("Database", DisableParallelization = true)]
    public class DatabaseCollection
    {
    }

    /// <summary>A database in a temp folder: a copy of the built template bin/DB/empty.db3, or an
    /// .mdb made by the Access stand-in (stubs/AccessMdb).</summary>
    internal sealed class TestDatabase : IDisposable
    {
        public readonly string Folder;
        public readonly string Path;

        private TestDatabase(string name)
        {
            Folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "valnelix-dal-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            Path = System.IO.Path.Combine(Folder, name);
        }

        public static string Root
        {
            get
            {
                DirectoryInfo d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                while (!File.Exists(System.IO.Path.Combine(d.FullName, "Valnelix.sln"))) d = d.Parent;
                return d.FullName;
            }
        }

        public static TestDatabase FromTemplate()
        {
            TestDatabase db = new TestDatabase("EnergyManagerData.db3");
            File.Copy(System.IO.Path.Combine(Root, "bin", "DB", "empty.db3"), db.Path);
            PWClassObject.OpenDataSource(db.Path);
            return db;
        }

        public static TestDatabase FromAccessStandIn()
        {
            TestDatabase db = new TestDatabase("EnergyManagerData.mdb");
            Process p = Process.Start(new ProcessStartInfo("bash", string.Format("\"{0}\" \"{1}\"",
                System.IO.Path.Combine(Root, "stubs", "AccessMdb", "make-mdb.sh"), db.Path)) { UseShellExecute = false });
            p.WaitForExit();
            Assert.Equal(0, p.ExitCode);
            PWClassObject.OpenDataSource(db.Path);
            return db;
        }

        /// <summary>Closes and opens the file again, so objects are read from the file, not the
        /// cache; by a path with Windows separators, as the settings give it.</summary>
        public void Reopen()
        {
            PWClassObject.OpenDataSource(Path.Replace('/', '\\'));
        }

        public void Dispose()
        {
            PWClassObject.CloseDataSource();
            try
            {
                Directory.Delete(Folder, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
