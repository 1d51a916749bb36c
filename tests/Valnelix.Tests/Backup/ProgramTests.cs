using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using SyteRio;
using Valnelix.Core;
using Valnelix.Dal;
using Valnelix.Settings;
using Valnelix.Tests.Core;
using Xunit;

namespace Valnelix.Tests.Backup
{
    /// <summary>CalberixBackup.exe with its switches, and its crash and exit handlers.</summary>
    [Collection("Database")]
    public class ProgramTests
    {
        /// <summary>
        /// Runs bin/CalberixBackup.exe in dir, with a process register of its own there (so that
        /// no program of another test is stopped).
        /// </summary>
        private static void Run(string dir, string args)
        {
            // The executable runs under mono. Its path is quoted so that a root folder with spaces
            // stays one argument, and the switches follow after it.
            ProcessStartInfo si = new ProcessStartInfo("mono", "\"" + Path.Combine(CoreFolder.Root, "bin", "CalberixBackup.exe") + "\" " + args);
            // Environment variables can only be set for the child process when the shell is not
            // used.
            si.UseShellExecute = false;
            si.WorkingDirectory = dir;
            // Mono's path mapping lets the program use Windows-style paths, with backslashes and
            // any letter case, on this file system.
            si.EnvironmentVariables["MONO_IOMAP"] = "all";
            // The program keeps its process register under this folder, so the child's register
            // lands in the test folder, at the path built again in the third test.
            si.EnvironmentVariables["XDG_DATA_HOME"] = dir;
            using (Process p = Process.Start(si))
            {
                // After two minutes a hung program fails the test instead of blocking the run; a
                // nonzero exit code fails it too.
                Assert.True(p.WaitForExit(120000));
                Assert.Equal(0, p.ExitCode);
            }
        }

        private static void Invoke(string method, params object[] args)
        {
            // The program's handlers are static and non-public, so they are reached by reflection;
            // an exception they throw comes back wrapped in a TargetInvocationException.
            typeof(MainForm).Assembly.GetType("SyteRio.Program").GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, args);
        }

        [Fact]
        public void SilentBackupWritesABackupIntoTheWorkingFolder()
        {
            using (CoreFolder f = new CoreFolder())
            {
                string db = MainFormTests.NewDatabase(f, "data.db3", "Kitchen");
                Run(f.Dir, "/silentbackup /db=\"" + db + "\"");

                // Exactly one file with the backup extension must be written into the working
                // folder.
                string backup = Assert.Single(Directory.GetFiles(f.Dir, "*" + PWBackup.SYTERIO_FILE_EXTENTION));
                // stamped with the version of the database: a program with one of this build open restores it
                PWSettings.DatabaseVersion = new DateTime(2012, 9, 1);
                // The backup is restored into a new file, and the settings then point at it, so
                // RoomName reads the restored data.
                PWSettings.DatabasePath = PWBackup.RestoreBackup(backup, f.File("restored.db3"));
                Assert.Equal("Kitchen", MainFormTests.RoomName());
            }
        }

        [Fact]
        public void ConversionMakesAnSqliteDatabaseWithTheObjectsOfTheAccessOne()
        {
            using (CoreFolder f = new CoreFolder())
            {
                // an .mdb of the Access stand-in (the template DB\empty.mdb is made by stubs/AccessMdb)
                f.OpenNewDatabase("data.mdb");
                // Before the conversion the open database is the Access one.
                Assert.False(PWDBObject.IsSqlite);
                PWModule module = PWModule.Get(0);
                module.MACAddress = "000D6F0000C00001";
                module.Store();
                PWAppliance appl = PWAppliance.Get(0);
                appl.Name = "Fridge";
                appl.Store();
                module.AddAppliance(appl);
                PWRoom room = PWRoom.Get(0);
                room.Name = "Kitchen";
                room.Store();
                room.AddAppliance(appl);
                // The database is closed so that the child process can read and rename the .mdb
                // file.
                PWCore.Close();

                Run(f.Dir, "/tosqlite /db=\"" + f.File("data.mdb") + "\"");

                // The source is kept as data.mdb.old, and the SQLite file is written beside it as
                // data.db3.
                Assert.False(File.Exists(f.File("data.mdb")));
                Assert.True(File.Exists(f.File("data.mdb.old")));
                PWSettings.DatabasePath = f.File("data.db3");
                PWCore.InitDatabase();
                Assert.True(PWDBObject.IsSqlite);
                // Exactly one appliance must come across, still linked to its module and its room.
                PWAppliance fridge = Assert.Single(PWAppliance.List);
                Assert.Equal("Fridge", fridge.Name);
                Assert.Equal("000D6F0000C00001", fridge.Module.MACAddress);
                Assert.Equal("Kitchen", fridge.Room.Name);
            }
        }

        [Fact]
        public void TheMainProgramStoppedAtTheStartIsStartedAgainAtTheEnd()
        {
            using (CoreFolder f = new CoreFolder())
            {
                string db = MainFormTests.NewDatabase(f, "data.db3", "Kitchen");
                // the main program in the register of the run: how to start it, no process
                string register = Path.Combine(f.Dir, PWSettings.RegistrySubPath, "Processes");
                Directory.CreateDirectory(register);
                File.WriteAllLines(Path.Combine(register, PWApplication.SourceId + ".reg"), new[] {
                    "FileName=/bin/sh", "Arguments=-c \"touch started\"", "WorkingDirectory=" + f.Dir, "Pid=0", "Stop=0" });

                // a conversion of a database that is SQLite already ends at once
                Run(f.Dir, "/tosqlite /db=\"" + db + "\"");

                // The main program's entry leaves the register when the run ends.
                Assert.False(File.Exists(Path.Combine(register, PWApplication.SourceId + ".reg")));
                // The touch command runs in its own process, so the test waits up to 10 s for its
                // file.
                Assert.True(SpinWait.SpinUntil(() => File.Exists(f.File("started")), 10000));
            }
        }

        [Fact]
        public void ExitRemovesATemporaryDatabaseThatWasNotSaved()
        {
            using (CoreFolder f = new CoreFolder())
            {
                string db = MainFormTests.NewDatabase(f, "temp.db3", "Kitchen");
                // TempDatabase and ReadOnly are static settings shared with the other tests of the
                // collection, so the finally block resets them.
                PWSettings.TempDatabase = db;
                try
                {
                    Invoke("Application_ApplicationExit", null, EventArgs.Empty);
                    Assert.False(File.Exists(db));
                }
                finally
                {
                    PWSettings.TempDatabase = null;
                    PWSettings.ReadOnly = false;
                }
            }
        }

        [Fact]
        public void CrashAsksToSendDebugInfoAndEndsTheProgram()
        {
            using (CoreFolder f = new CoreFolder())
            using (MainForm form = new MainForm())
            {
                f.OpenNewDatabase("data.db3");
                form.Show();
                // the end of the program is asked of every window: the test's windows refuse it,
                // so that the test host lives on
                bool exitAsked = false;
                // Only closes asked by the exit call are refused; the form.Close at the end of the
                // test still goes through.
                FormClosingEventHandler refuse = delegate(object sender, FormClosingEventArgs e)
                {
                    if (e.CloseReason == CloseReason.ApplicationExitCall)
                    {
                        exitAsked = true;
                        e.Cancel = true;
                    }
                };
                // A snapshot is taken so that the same windows lose the handler in the finally
                // block, even if OpenForms changes meanwhile.
                Form[] open = Application.OpenForms.Cast<Form>().ToArray();
                foreach (Form w in open)
                    w.FormClosing += refuse;
                try
                {
                    using (DialogDriver driver = new DialogDriver(form))
                    {
                        // The answer No means the message box is answered without sending debug
                        // info.
                        driver.Answer = DialogResult.No;
                        Invoke("Application_ThreadException", null, new ThreadExceptionEventArgs(new InvalidOperationException("boom")));
                        Assert.Equal("Fatal error: boom\nSend debug info?", Assert.Single(driver.Messages));
                    }
                }
                finally
                {
                    foreach (Form w in open)
                        w.FormClosing -= refuse;
                }
                // The crash handler closes the core and asks every window to end the program.
                Assert.False(PWCore.IsOpen);
                Assert.True(exitAsked);
                form.Close();
            }
        }
    }
}
