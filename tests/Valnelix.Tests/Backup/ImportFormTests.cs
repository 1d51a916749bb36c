/*
 * Drives the database import form through its buttons, as a user would, and then opens the
 * resulting database to check what was merged. The Backup helper builds a small database, closes
 * it and packs it into a .lemn backup. Each test stacks two disposables: a CoreFolder for the
 * files and a DialogDriver that supplies file paths to the form's dialogs and records its message
 * boxes. Tests either import one backup and then add another, or start a new database and add to
 * it. They also cover files that are not backups and an add whose source copy has been deleted.
 * All of them run in the "Database" collection because they share static settings such as
 * ApplicationTempPath and DatabasePath.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SyteRio;
using Valnelix.Core;
using Valnelix.Dal;
using Valnelix.Settings;
using Valnelix.Tests.Core;
using Xunit;

namespace Valnelix.Tests.Backup
{
    /// <summary>The database import tool (/doimport), clicked as a user does.</summary>
    [Collection("Database")]
    public class ImportFormTests
    {
        /// <summary>A backup of a database with a Kitchen holding an appliance on a module, and an
        /// appliance without one.</summary>
        private static string Backup(CoreFolder f, string name, string mac)
        {
            // Each call gets its own name, so backups a and b sit side by side in the same folder.
            // After the call, this database is the open one that the following Get and Store calls
            // write into.
            string db = f.OpenNewDatabase(name + ".db3");
            // The module gets the MAC passed in. Callers use different MACs, so a merge of two
            // backups keeps two distinct modules.
            PWModule module = PWModule.Get(0);
            module.MACAddress = mac;
            module.Store();
            PWAppliance fridge = PWAppliance.Get(0);
            fridge.Name = "Fridge";
            fridge.Store();
            // Only the fridge is put on a module. The lamp stays without one, and that is what the
            // import's default filter leaves out of an added backup.
            module.AddAppliance(fridge);
            PWAppliance lamp = PWAppliance.Get(0);
            lamp.Name = "Lamp";
            lamp.Store();
            PWRoom room = PWRoom.Get(0);
            room.Name = "Kitchen";
            room.Store();
            // The room gets only the fridge, so an import that keeps module-less appliances out
            // still fills the Kitchen.
            room.AddAppliance(fridge);
            // The core is closed before the backup is written, so the backup is taken from the
            // finished database file.
            PWCore.Close();
            // The returned path is this .lemn file, which sits next to the .db3 in the CoreFolder.
            PWBackup.SaveBackupAndWait(db, f.File(name + ".lemn"));
            return f.File(name + ".lemn");
        }

        [Fact]
        public void ImportThenAddMergesAsSetAndSavesABackup()
        {
            using (CoreFolder f = new CoreFolder())
            {
                // Temporary files go into a folder under the CoreFolder. The trailing slash is
                // added because the setting is concatenated as a directory path.
                PWSettings.ApplicationTempPath = f.File("temp") + "/";
                // The two backups have different module MACs but the same appliance and room
                // names, so the merge has to deal with a clash on both.
                string a = Backup(f, "a", "000D6F0000D00001");
                string b = Backup(f, "b", "000D6F0000D00002");
                using (ImportForm form = new ImportForm())
                using (DialogDriver driver = new DialogDriver(form))
                {
                    form.Show();
                    // The path handed to the driver is the one picked up by the file-selection
                    // click that follows.
                    driver.File(a);
                    DialogDriver.Click(MainFormTests.Get(form, "btSelectImportFile"));
                    // Import only becomes enabled once a valid backup file has been selected.
                    Assert.True(MainFormTests.Get(form, "btImport").Enabled);
                    DialogDriver.Click(MainFormTests.Get(form, "btImport"));
                    // Add waits for the next backup: the imported one is the working database.
                    Assert.False(MainFormTests.Get(form, "btImport").Enabled);

                    // The second backup is added on top of the imported a, under a prefix, with
                    // the defaults left as they are.
                    driver.File(b);
                    DialogDriver.Click(MainFormTests.Get(form, "btSelectImportFile"));
                    // defaults: rooms merged, appliances without a module left out; a prefix typed
                    MainFormTests.Get(form, "tbPrefix").Text = " B-";
                    // While the add runs, Save, New and Cancel are off.
                    System.Reflection.FieldInfo running = typeof(ImportForm).GetField("_importThread", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                    Control save = MainFormTests.Get(form, "btSave");
                    Control create = MainFormTests.Get(form, "btNewDatabase"), cancel = MainFormTests.Get(form, "btCancel");
                    // These flags are shared between the test thread and the watcher thread. The
                    // watcher stops once added is true.
                    bool adding = false, otherEnabled = false, added = false;
                    System.Threading.Thread watch = new System.Threading.Thread(() =>
                    {
                        // The watcher polls every 5 ms. It ignores polls when no import thread
                        // exists, and ORs together every enabled state of Save, New and Cancel
                        // that it sees while one does.
                        for (; !added; System.Threading.Thread.Sleep(5))
                        {
                            if (running.GetValue(form) == null) continue;
                            adding = true;
                            otherEnabled |= save.Enabled || create.Enabled || cancel.Enabled;
                        }
                    });
                    watch.Start();
                    // added is set only after the click returns, so the watcher covers the whole
                    // time the add thread runs.
                    DialogDriver.Click(MainFormTests.Get(form, "btImport"));
                    added = true;
                    watch.Join();
                    // adding shows that the watcher saw the thread at least once. Otherwise the
                    // check that the buttons were off would pass without ever having been tested.
                    Assert.True(adding);
                    Assert.False(otherEnabled);
                    // After the add, Save is back on.
                    Assert.True(save.Enabled);

                    driver.File(f.File("merged.lemn"));
                    DialogDriver.Click(MainFormTests.Get(form, "btSave"));
                    // The message loop is pumped before tbLog is read, so the log lines from the
                    // save are there to check.
                    DialogDriver.Pump(() => false, 1);
                    string log = MainFormTests.Get(form, "tbLog").Text;
                    // Two appliances are found, the fridge and the lamp of backup b. Only one of
                    // them is taken over in the end.
                    Assert.Contains("Found 2 appliances.", log);
                    Assert.Contains("Finished.", log);
                    Assert.DoesNotContain("Error", log);
                    form.Close();
                }
                // DatabaseVersion is set before the saved backup is restored into merged.db3 and
                // opened as the current database.
                PWSettings.DatabaseVersion = new System.DateTime(2099, 1, 1);
                PWSettings.DatabasePath = PWBackup.RestoreBackup(f.File("merged.lemn"), f.File("merged.db3"));
                PWCore.InitDatabase();
                // The result is Fridge and Lamp from a, plus b's fridge under the prefix. b's lamp
                // has no module and is left out. The leading space typed in the prefix does not
                // show up in the name.
                Assert.Equal(new[] { "B-Fridge", "Fridge", "Lamp" }, PWAppliance.List.Select(x => x.Name).OrderBy(x => x).ToArray());
                // Both backups have a Kitchen, and they are merged into one room that holds a's
                // fridge and b's fridge.
                PWRoom kitchen = Assert.Single(PWRoom.List);
                Assert.Equal(2, kitchen.Appliances.Count);
                // The two modules come from the two different MACs, one per backup.
                Assert.Equal(2, PWModule.List.Count);
                // The static temp path is cleared, so it no longer points into this test's folder
                // once the folder is disposed.
                PWSettings.ApplicationTempPath = null;
            }
        }

        [Fact]
        public void NewThenAddGivesAnEmptyDatabaseWithTheBackupAdded()
        {
            using (CoreFolder f = new CoreFolder())
            {
                PWSettings.ApplicationTempPath = f.File("temp") + "/";
                string a = Backup(f, "a", "000D6F0000D00003");
                using (ImportForm form = new ImportForm())
                using (DialogDriver driver = new DialogDriver(form))
                {
                    form.Show();
                    // New turns the import button into an Add button, which the Title check
                    // confirms.
                    DialogDriver.Click(MainFormTests.Get(form, "btNewDatabase"));
                    Assert.Equal("Add", ((Valnelix.UI.Controls.PWTextButton)MainFormTests.Get(form, "btImport")).Title);
                    driver.File(a);
                    DialogDriver.Click(MainFormTests.Get(form, "btSelectImportFile"));
                    DialogDriver.Click(MainFormTests.Get(form, "btImport"));
                    form.Close();
                }
                // No restore step is needed here: the add works on the new database, and the core
                // opens it from the current settings.
                PWCore.InitDatabase();
                // Only the fridge is added. The lamp has no module and is filtered out.
                Assert.Equal("Fridge", Assert.Single(PWAppliance.List).Name);
                Assert.Equal("Kitchen", Assert.Single(PWRoom.List).Name);
                PWSettings.ApplicationTempPath = null;
            }
        }

        [Fact]
        public void AFileThatIsNoBackupIsRefusedAndTheMergeStillSaves()
        {
            using (CoreFolder f = new CoreFolder())
            {
                PWSettings.ApplicationTempPath = f.File("temp") + "/";
                string a = Backup(f, "a", "000D6F0000D00005");
                // The first of two files that must be refused is plain text with a .txt extension.
                File.WriteAllText(f.File("notes.txt"), "not a backup");
                // a zip without the backup comment
                Valnelix.Util.PWZip.CreateNewZipFile(f.File("x.lemn"), new FileInfo(f.File("notes.txt")), null, null);
                using (ImportForm form = new ImportForm())
                using (DialogDriver driver = new DialogDriver(form))
                {
                    form.Show();
                    DialogDriver.Click(MainFormTests.Get(form, "btNewDatabase"));
                    driver.File(a);
                    DialogDriver.Click(MainFormTests.Get(form, "btSelectImportFile"));
                    // Backup a is added first. The two bad selections that follow must not undo it
                    // or block saving.
                    DialogDriver.Click(MainFormTests.Get(form, "btImport"));
                    driver.File(f.File("notes.txt"));
                    DialogDriver.Click(MainFormTests.Get(form, "btSelectImportFile"));
                    driver.File(f.File("x.lemn"));
                    DialogDriver.Click(MainFormTests.Get(form, "btSelectImportFile"));
                    driver.File(f.File("merged.lemn"));
                    DialogDriver.Click(MainFormTests.Get(form, "btSave"));
                    DialogDriver.Pump(() => false, 1);
                    string log = MainFormTests.Get(form, "tbLog").Text;
                    // Splitting on the message and subtracting 1 counts how often it occurs. Two
                    // means each bad file was refused exactly once.
                    Assert.Equal(2, log.Split(new[] { "Error on validating backup file: " }, System.StringSplitOptions.None).Length - 1);
                    form.Close();
                }
                PWSettings.DatabasePath = PWBackup.RestoreBackup(f.File("merged.lemn"), f.File("merged.db3"));
                PWCore.InitDatabase();
                // The saved merge holds only a's fridge, so neither refused file added anything.
                Assert.Equal("Fridge", Assert.Single(PWAppliance.List).Name);
                PWSettings.ApplicationTempPath = null;
            }
        }

        [Fact]
        public void AFailedAddIsNotSaved()
        {
            using (CoreFolder f = new CoreFolder())
            {
                PWSettings.ApplicationTempPath = f.File("temp") + "/";
                string a = Backup(f, "a", "000D6F0000D00004");
                using (ImportForm form = new ImportForm())
                using (DialogDriver driver = new DialogDriver(form))
                {
                    form.Show();
                    DialogDriver.Click(MainFormTests.Get(form, "btNewDatabase"));
                    driver.File(a);
                    DialogDriver.Click(MainFormTests.Get(form, "btSelectImportFile"));
                    // the checked copy of the backup (the database last opened) is gone before it is added
                    File.Delete(PWSettings.DatabasePath);
                    DialogDriver.Click(MainFormTests.Get(form, "btImport"));
                    DialogDriver.Click(MainFormTests.Get(form, "btSave"));
                    // The failed add writes an "Error: " line to the log.
                    Assert.Contains("Error: ", MainFormTests.Get(form, "tbLog").Text);
                    // Save then shows exactly one message box, which names the missing database
                    // location. This confirms that nothing was written.
                    Assert.Equal("Database location unknown.", Assert.Single(driver.Messages));
                    form.Close();
                }
                PWSettings.ApplicationTempPath = null;
            }
        }
    }
}
