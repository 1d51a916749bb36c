using System;
using System.Collections.Generic;
using System.IO;
using Valnelix.Core;
using Valnelix.Dal;
using Valnelix.Settings;
using Xunit;

namespace Valnelix.Tests.Core
{
    /// <summary>
    /// The tests in this collection share PWSettings, PWCore and other static state, and xUnit
    /// never runs tests of one collection in parallel.
    /// </summary>
    [Collection("Database")]
    public class CoreTests
    {
        [Fact]
        public void ParseCommandArgumentsSetsTheSettings()
        {
            // /db below overwrites the static DatabasePath, so it is saved here and put back in
            // the finally block.
            string db = PWSettings.DatabasePath;
            try
            {
                // Switches may start with "/" or "-" and their names ignore case. A quoted value
                // keeps its space and loses the quotes. An unknown switch or a plain argument does
                // not stop the parse.
                PWApplication.ParseCommandArguments(new string[] {
                    "/silentbackup", "-ToSqLite=1", "/db=\"/tmp/core test/x.db3\"", "/nodetimeout=7",
                    "/comportnames=tcp://127.0.0.1:5001,tcp://127.0.0.1:5002", "/customtitle=My title", "/nosuchswitch=3", "plain" });
                Assert.True(PWSettings.SilentBackup);
                Assert.True(PWSettings.ToSqLite);
                Assert.Equal("/tmp/core test/x.db3", PWSettings.DatabasePath);
                Assert.True(PWSettings.UseSqLite);
                Assert.Equal(7, PWSettings.NodeTimeOut);
                Assert.Contains("tcp://127.0.0.1:5002", PWSettings.ComPortNames);
                Assert.Equal("My title", PWSettings.CustomTitle);

                // A later parse overrides earlier values, and both "0" and "false" turn a flag
                // off.
                PWApplication.ParseCommandArguments(new string[] { "/silentbackup=0", "/tosqlite=false" });
                Assert.False(PWSettings.SilentBackup);
                Assert.False(PWSettings.ToSqLite);
            }
            finally
            {
                // These settings outlive the test, so they are reset for the tests that follow in
                // the collection.
                PWSettings.ComPortNames.Clear();
                PWSettings.NodeTimeOut = 0;
                PWSettings.CustomTitle = null;
                PWSettings.DatabasePath = db;
            }
        }

        [Fact]
        public void TranslateGivesTheTextOfTheCode()
        {
            Assert.Equal("Add modules", PWTranslate.T("{Add modules}"));
            // Line breaks are written as "\n" in the table.
            Assert.Equal("Backup error:\ndisk full", PWTranslate.F("{Backup error:\n{0}}", "disk full"));
            // Codes that are not in the table lose their braces, rich text codes their marker too.
            Assert.Equal("No such text", PWTranslate.T("{No such text}"));
            // Both the "rtf:" marker and a trailing "\n" after the closing brace are dropped.
            Assert.Equal("Prepare the update.", PWTranslate.T("{rtf:Prepare the update.}"));
            Assert.Equal("Modules added.", PWTranslate.T("{rtf:Modules added.}\n"));
            Assert.Equal("plain", PWTranslate.T("plain"));
            // A code with "|" separators becomes one list entry per part.
            Assert.Equal(new List<string> { "off", "medium", "high" }, PWTranslate.TranslateList("{off|medium|high}"));
            // A text that doesn't format comes back translated.
            Assert.Equal("a {0", PWTranslate.F("{a {0}", 1));
        }

        [Fact]
        public void NewDatabaseGetsTheVersionAndKeepsTheSettings()
        {
            using (CoreFolder f = new CoreFolder())
            {
                // A database is made from the template in a temporary folder and opened.
                string db = f.OpenNewDatabase("EnergyManagerData.db3");
                Assert.True(PWCore.IsOpen);
                // The template is upgraded to the version of this build.
                Assert.Equal("2011-06-02", PWCore.OriginalDatabaseVersion);
                Assert.Equal(PWCore.DATABASEVERSION, PWCore.DatabaseVersion);
                Assert.Equal(new DateTime(2012, 9, 1), PWSettings.DatabaseVersion.Date);
                // PWSettings reads its stored values from the open database.
                PWSetting.GetByName("LicenseHash").String = "ABCD";
                Assert.Equal("ABCD", PWSettings.ApplicationLicense);

                // Once the database is closed, the licence reads as "", so the value is not kept
                // in memory after Close.
                PWCore.Close();
                Assert.False(PWCore.IsOpen);
                Assert.Equal("", PWSettings.ApplicationLicense);

                // This file was upgraded on the first open, so its original version now equals
                // DATABASEVERSION, and the licence written before Close is read again.
                PWCore.InitDatabase();
                Assert.Equal(PWCore.DATABASEVERSION, PWCore.OriginalDatabaseVersion);
                Assert.Equal("ABCD", PWSettings.ApplicationLicense);
            }
        }

        [Fact]
        public void NewDatabaseNeedsTheTemplate()
        {
            using (CoreFolder f = new CoreFolder())
            {
                // The startup folder is empty, so the template is not found and CreateNewDb
                // throws.
                PWApplication.StartupPath = f.Dir;
                Assert.Throws<Valnelix.Util.PWException>(() => PWApplication.Paths.CreateNewDb(f.File("x.db3")));
                PWSettings.DatabasePath = f.File("missing.db3");
                // A missing database file is not created on open; InitDatabase throws and the core
                // stays closed.
                Assert.Throws<Valnelix.Util.PWException>(() => PWCore.InitDatabase());
                Assert.False(PWCore.IsOpen);
            }
        }

        [Fact]
        public void BackupSavesAndRestoresTheDatabase()
        {
            using (CoreFolder f = new CoreFolder())
            {
                string db = f.OpenNewDatabase("EnergyManagerData.db3");
                // Get(0) gives a new object, and Store gives it its Id.
                PWAppliance appl = PWAppliance.Get(0);
                appl.Name = "Fridge";
                appl.Store();
                // The backup and the restore below both run with the core closed.
                PWCore.Close();

                // CreateFilename gives only a file name, so it is placed in the test folder.
                string backup = f.File(PWBackup.CreateFilename());
                PWBackup.SaveBackupAndWait(db, backup);
                Assert.Equal("", PWBackup.LastError);
                Assert.True(File.Exists(backup));

                PWCore.InitDatabase();
                PWAppliance.GetByName("Fridge").Delete();
                // GetByName never returns null here; an unknown name gives an object with Id 0.
                Assert.Equal(0, PWAppliance.GetByName("Fridge").Id);
                PWCore.Close();

                // RestoreBackup returns the path it restored to.
                Assert.Equal(db, PWBackup.RestoreBackup(backup, db));
                PWCore.InitDatabase();
                Assert.True(PWAppliance.GetByName("Fridge").Id > 0);
            }
        }

        [Fact]
        public void RestoreRefusesABackupOfANewerDatabase()
        {
            using (CoreFolder f = new CoreFolder())
            {
                string db = f.OpenNewDatabase("EnergyManagerData.db3");
                PWCore.Close();
                string backup = f.File("newer.lemn");
                DateTime version = PWSettings.DatabaseVersion;
                try
                {
                    // The version is raised by one day only while saving, so the backup is stamped
                    // newer than this build. The finally block restores it even if the save
                    // throws.
                    PWSettings.DatabaseVersion = version.AddDays(1);
                    PWBackup.SaveBackupAndWait(db, backup);
                }
                finally
                {
                    PWSettings.DatabaseVersion = version;
                }
                Assert.Throws<Valnelix.Util.PWException>(() => PWBackup.RestoreBackup(backup, db));
                // A refused restore leaves the existing database in place.
                Assert.True(File.Exists(db));
            }
        }
            [Fact]
        public void WorkFileIsWrittenBackToTheDatabaseOnClose()
        {
            using (CoreFolder f = new CoreFolder())
            {
                // With a work folder set, the open database is worked on as a copy, the WorkFile.
                PWSettings.WorkFolder = f.File("work");
                try
                {
                    string db = f.OpenNewDatabase("EnergyManagerData.db3");
                    Assert.True(File.Exists(PWSettings.WorkFile));
                    PWAppliance appl = PWAppliance.Get(0);
                    appl.Name = "Dryer";
                    appl.Store();
                    PWCore.Close();
                }
                finally
                {
                    // The work folder is cleared before reopening, so InitDatabase reads the
                    // database file itself. The "Dryer" therefore proves that Close copied the
                    // work file back.
                    PWSettings.WorkFolder = null;
                }
                PWCore.InitDatabase();
                Assert.True(PWAppliance.GetByName("Dryer").Id > 0);
            }
        }

        [Fact]
        public void ChangedObjectsAreReported()
        {
            using (CoreFolder f = new CoreFolder())
            {
                f.OpenNewDatabase("EnergyManagerData.db3");
                PWModule mod = PWModule.Get(0);
                mod.MACAddress = "000D6F0000000009";
                mod.Type = PWModule.TYPE_NR;
                mod.Store();
                List<PWClassObject> updated = new List<PWClassObject>();
                // The handler runs on the core threads, so the list is locked.
                PWClassObject.ObjectUpdateHandler h = o => { lock (updated) updated.Add(o); };
                PWCore.onObjectUpdate += h;
                try
                {
                    PWCore.StartThreads();
                    mod.PowerUsage = 40;
                    // Polls for up to 50 × 100 ms = 5 s.
                    for (int i = 0; i < 50 && !updated.Contains(mod); i++) System.Threading.Thread.Sleep(100);
                    Assert.Contains(mod, updated);
                }
                finally
                {
                    // onObjectUpdate is static, so the handler is removed before later tests
                    // change objects.
                    PWCore.onObjectUpdate -= h;
                    PWCore.StopThreads();
                }
            }
        }

        [Fact]
        public void ModuleEventRunsItsEventScript()
        {
            using (CoreFolder f = new CoreFolder())
            {
                f.OpenNewDatabase("EnergyManagerData.db3");
                // The script is named after the unique test folder because EventScriptsRootFolder
                // is shared. It is deleted in the finally block.
                string script = Path.Combine(Directory.CreateDirectory(PWApplication.EventScriptsRootFolder).FullName, Path.GetFileName(f.Dir) + ".pte");
                File.WriteAllText(script, "<% function onpwru($object, $args) %>file.write('" + f.File("event.txt") + "', $object + ' ' + $args[0])<% /function %>");
                PWModule mod = PWModule.Get(0);
                mod.MACAddress = "000D6F0000000009";
                mod.Type = PWModule.TYPE_NR;
                mod.EventScriptFile = Path.GetFileName(script);
                // EventTypes is a comma-separated list that starts with a comma.
                mod.EventTypes = ",pwru";
                mod.EventEnabled = true;
                mod.Store();
                // as PWCore.StartThreads does when the licence allows event scripting
                PWClassObject.EventScriptHandler = PWCore.RunEventScript;
                try
                {
                    mod.PowerUsage = 120;
                    // The file is read right after the setter with no wait, so the script must
                    // have run inside the PowerUsage setter.
                    Assert.Equal(mod.Name + " 120", File.ReadAllText(f.File("event.txt")));
                }
                finally
                {
                    PWClassObject.EventScriptHandler = null;
                    File.Delete(script);
                }
            }
        }

        [Fact]
        public void ScheduleThreadReadsTodaysValueMondayFirst()
        {
            using (CoreFolder f = new CoreFolder())
            {
                f.OpenNewDatabase("EnergyManagerData.db3");
                PWSchedule sched = PWSchedule.Get(0);
                sched.Name = "Week";
                int[] v = new int[7 * 96];
                // There are 7 days × 96 quarter hours, and every slot of day d holds d + 1. For
                // example, slot 197 lies in day 197 / 96 = 2 and holds 3.
                for (int i = 0; i < v.Length; i++) v[i] = i / 96 + 1;
                sched.ScheduleValues = v;
                sched.EventTypes = ",edge";
                sched.EventEnabled = true;
                sched.Store();
                object[] edge = null;
                PWClassObject.EventScriptHandler = (o, ev, args) => edge = args;
                try
                {
                    // as PWCore.StartScheduleThread does when the licence allows event scripting
                    Valnelix.Core.Threads.ScheduleTimerEventThread.StartThread(sched);
                    // Waits up to 750 × 100 ms = 75 s for the first edge.
                    for (int i = 0; i < 750 && edge == null; i++) System.Threading.Thread.Sleep(100);
                    DateTime t = (DateTime)edge[0];
                    // Slot day 0 is Monday, so Sunday maps to 7 and every other day to its
                    // DayOfWeek number.
                    Assert.Equal(t.DayOfWeek == DayOfWeek.Sunday ? 7 : (int)t.DayOfWeek, (double)edge[1]);
                }
                finally
                {
                    Valnelix.Core.Threads.ScheduleTimerEventThread.StopThreads();
                    PWClassObject.EventScriptHandler = null;
                }
            }
        }

        [Fact]
        public void LicenceCheckRefusesWithoutLicence()
        {
            using (CoreFolder f = new CoreFolder())
            {
                f.OpenNewDatabase("EnergyManagerData.db3");
                // The template database holds no licence, so the check fails with code 2 and does
                // not mark it as confirmed.
                PWPortalException ex = Assert.Throws<PWPortalException>(() => PWPortal.CheckLicense(true));
                Assert.Equal(2, ex.ErrorCode);
                Assert.Equal("License missing. Run configuration wizard.", ex.Message);
                Assert.False(PWSetting.GetByName("LicenseConfirmed").Bool);
            }
        }
    }
}
