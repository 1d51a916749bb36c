using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SyteRio;
using Valnelix.Core;
using Valnelix.Dal;
using Valnelix.Settings;
using Valnelix.Tests.Core;
using Xunit;

namespace Valnelix.Tests.Backup
{
    /// <summary>The Backup &amp; Restore window, clicked as a user does.</summary>
    [Collection("Database")]
    public class MainFormTests
    {
        internal static Control Get(object form, string field)
        {
            // Reads a field by name, public or not. A name with no such field gives a
            // NullReferenceException, and a field that is no Control gives an
            // InvalidCastException.
            return (Control)form.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(form);
        }

        /// <summary>A database from the template with a room of the given name; closed.</summary>
        internal static string NewDatabase(CoreFolder f, string file, string room)
        {
            // Closed before returning, so the form can back up or restore the file.
            string path = f.OpenNewDatabase(file);
            PWRoom r = PWRoom.Get(0);
            r.Name = room;
            r.Store();
            PWCore.Close();
            return path;
        }

        internal static string RoomName()
        {
            // Opens, expects exactly one room, and closes again, so the next step finds the
            // database closed.
            PWCore.InitDatabase();
            string name = Assert.Single(PWRoom.List).Name;
            PWCore.Close();
            return name;
        }

        [Fact]
        public void BackUpThenRestoreGivesTheDatabaseBack()
        {
            using (CoreFolder f = new CoreFolder())
            using (MainForm form = new MainForm())
            {
                PWSettings.ApplicationTempPath = f.File("temp") + "/";
                string db = NewDatabase(f, "data.db3", "Kitchen");
                string backup = f.File("kitchen.lemn");
                form.Show();
                using (DialogDriver driver = new DialogDriver(form))
                {
                    driver.File(backup);
                    DialogDriver.Click(Get(form, "btBackup"));
                    // The backup runs in the background; the test pumps messages for up to 30
                    // until a message is shown.
                    Assert.True(DialogDriver.Pump(() => driver.Messages.Count > 0, 30));
                    Assert.Equal("Backup finished.", driver.Messages[0]);
                    Assert.True(File.Exists(backup));
                    Assert.True(Get(form, "btRestore").Enabled);

                    // The room is renamed after the backup, so "Kitchen" at the end proves the
                    // restore brought the old data back.
                    PWCore.InitDatabase();
                    PWRoom.List[0].Name = "Garage";
                    PWRoom.List[0].Store();
                    PWCore.Close();

                    driver.File(backup);
                    DialogDriver.Click(Get(form, "btRestore"));
                    // Message 0 is the backup's, so the restore's message is at 1.
                    Assert.Equal("Restore finished.", driver.Messages[1]);
                }
                Assert.Equal("Kitchen", RoomName());
                // The restore keeps the replaced database beside it with ".old" added.
                Assert.True(File.Exists(db + ".old"));
                form.Close();
                PWSettings.ApplicationTempPath = null;
            }
        }

        [Fact]
        public void BackUpWithoutADatabaseSaysItsLocationIsUnknown()
        {
            using (CoreFolder f = new CoreFolder())
            using (MainForm form = new MainForm())
            {
                PWSettings.DatabasePath = null;
                form.Show();
                using (DialogDriver driver = new DialogDriver(form))
                {
                    DialogDriver.Click(Get(form, "btBackup"));
                    Assert.Equal("Database location unknown.", Assert.Single(driver.Messages));
                }
                form.Close();
            }
        }

        [Fact]
        public void WindowShowsTheVersionAndItsTopBarCloseButtonClosesIt()
        {
            using (CoreFolder f = new CoreFolder())
            using (MainForm form = new MainForm())
            {
                form.Show();
                // Lets the pending messages run, so the top bar is set up before its label is
                // read.
                Application.DoEvents();
                Control top = Get(form, "tbTop");
                Assert.Equal("V" + PWSettings.ApplicationVersion, Get(top, "lbVersion").Text);
                Assert.Equal("Backup & Restore", form.Text);
                // The top bar's close button is found by its Tag "close".
                DialogDriver.Click(top.Controls.Cast<Control>().Single(c => "close".Equals(c.Tag)));
                // Either closing the window or hiding it is accepted.
                Assert.True(form.IsDisposed || !form.Visible);
            }
        }

        [Fact]
        public void CancelStopsTheBackupAndGivesTheButtonsBack()
        {
            using (CoreFolder f = new CoreFolder())
            using (MainForm form = new MainForm())
            {
                f.OpenNewDatabase("big.db3");
                // incompressible data, so that the backup runs long enough to be cancelled
                PWDBObject.ExecuteQuery("CREATE TABLE Filler (Data BLOB)");
                // 60,000,000 random bytes.
                PWDBObject.ExecuteQuery("INSERT INTO Filler VALUES (randomblob(60000000))");
                PWCore.Close();
                form.Show();
                using (DialogDriver driver = new DialogDriver(form))
                {
                    driver.File(f.File("big.lemn"));
                    DialogDriver.Click(Get(form, "btBackup"));
                    // Checked right after the click, while the backup is still running.
                    Assert.True(Get(form, "btCancel").Visible);
                    Assert.False(Get(form, "btBackup").Enabled);
                    DialogDriver.Click(Get(form, "btCancel"));
                    // the zip thread ends with "aborted" (or the error of the zip closed under it)
                    Assert.True(DialogDriver.Pump(() => PWBackup.LastError.Length > 0, 30));
                    Assert.False(Get(form, "btCancel").Visible);
                    Assert.True(Get(form, "btBackup").Enabled && Get(form, "btRestore").Enabled);
                    // the end is told, and the partial backup is deleted
                    Assert.True(DialogDriver.Pump(() => driver.Messages.Count > 0, 10));
                    // The expected message follows whichever error the zip thread ended with.
                    Assert.Equal(PWBackup.LastError == "aborted" ? "Backup aborted." : "Backup error:\n" + PWBackup.LastError, driver.Messages[0]);
                    Assert.False(File.Exists(f.File("big.lemn")));
                }
                form.Close();
            }
        }

        [Fact]
        public void HelpOpensTheManualOfTheProgramFolder()
        {
            using (CoreFolder f = new CoreFolder())
            using (MainForm form = new MainForm())
            {
                // the program folder with its manual, and a desktop that notes what it is asked to open
                PWSettings.ApplicationPath = f.Dir + "/";
                Directory.CreateDirectory(f.File("Manual"));
                File.WriteAllText(f.File("Manual/Manual_en.pdf"), "%PDF");
                File.WriteAllText(f.File("xdg-open"), "#!/bin/sh\necho \"$1\" > \"" + f.File("opened") + "\"\n");
                // The script must be executable to be run from PATH.
                Process.Start("chmod", "+x \"" + f.File("xdg-open") + "\"").WaitForExit();
                string path = Environment.GetEnvironmentVariable("PATH");
                Environment.SetEnvironmentVariable("PATH", f.Dir + ":" + path);
                try
                {
                    form.Show();
                    Control bottom = Get(form, "tbBottom");
                    DialogDriver.Click(Get(bottom, "btHelp"));
                    Assert.True(DialogDriver.Pump(() => File.Exists(f.File("opened")), 10));
                    // Trim drops the newline that echo adds.
                    Assert.Equal(f.File("Manual/Manual_en.pdf"), File.ReadAllText(f.File("opened")).Trim());
                }
                finally
                {
                    // PATH is set back even when an assertion fails, so later tests run with the
                    // usual PATH.
                    Environment.SetEnvironmentVariable("PATH", path);
                }
                form.Close();
            }
        }

        [Fact]
        public void RestoreRefusesABackupOfANewerVersionOrWithAWrongPasswordAndKeepsTheDatabase()
        {
            using (CoreFolder f = new CoreFolder())
            using (MainForm form = new MainForm())
            {
                PWSettings.ApplicationTempPath = f.File("temp") + "/";
                string db = NewDatabase(f, "data.db3", "Kitchen");
                // made by a program of a newer database version
                PWSettings.DatabaseVersion = new DateTime(2030, 1, 1);
                PWBackup.SaveBackupAndWait(db, f.File("newer.lemn"));
                // the right comment, another password
                PWCore.InitDatabase();
                PWCore.Close();
                PWBackup.SaveBackupAndWait(db, f.File("good.lemn"));
                // The same database zipped with good.lemn's comment and another password, so it
                // differs from a valid backup only in the password.
                Valnelix.Util.PWZip.CreateNewZipFile(f.File("wrong.lemn"), new FileInfo(db), Valnelix.Util.PWZip.ReadZipComment(f.File("good.lemn")), "wrong");

                form.Show();
                using (DialogDriver driver = new DialogDriver(form))
                {
                    driver.File(f.File("newer.lemn"));
                    DialogDriver.Click(Get(form, "btRestore"));
                    driver.File(f.File("wrong.lemn"));
                    DialogDriver.Click(Get(form, "btRestore"));
                    // One message for each refused restore.
                    Assert.Equal(2, driver.Messages.Count);
                    Assert.StartsWith("Restore error:\nThe backup was created with a newer version", driver.Messages[0]);
                    Assert.StartsWith("Restore error:", driver.Messages[1]);
                }
                Assert.Equal("Kitchen", RoomName());
                // A refused restore leaves the database where it is; no ".old" copy is made.
                Assert.False(File.Exists(db + ".old"));
                form.Close();
                PWSettings.ApplicationTempPath = null;
            }
        }
    }
}
