using System;
using System.Collections.Generic;
using System.IO;
using Valnelix.Dal;
using Xunit;

namespace Valnelix.Tests.Dal
{
    [Collection("Database")]
    public class ValnelixTests
    {
        /// <summary>A network with its coordinator and a plug module with an appliance, in a group
        /// and a room, on a schedule.</summary>
        private static PWAppliance Setup(string mcMac, string ncMac, string appliance)
        {
            PWNetwork netw = PWNetwork.Get(0);
            netw.Name = "Home";
            netw.Store();
            PWModule mc = PWModule.Get(0);
            mc.MACAddress = mcMac;
            mc.Type = PWModule.TYPE_MC;
            mc.Store();
            netw.AddModule(mc);
            PWModule nc = PWModule.Get(0);
            nc.MACAddress = ncMac;
            nc.Type = PWModule.TYPE_NC;
            nc.Store();
            netw.AddModule(nc);

            PWAppliance appl = PWAppliance.Get(0);
            appl.Name = appliance;
            appl.Type = "pwcentral";
            appl.Store();
            nc.AddAppliance(appl);

            PWRoom room = PWRoom.Get(0);
            room.Name = "Kitchen";
            room.Store();
            room.AddAppliance(appl);
            PWGroup group = PWGroup.Get(0);
            group.Name = "Lights";
            group.Store();
            group.AddAppliance(appl);

            PWSchedule sched = PWSchedule.Get(0);
            sched.Name = "Night";
            // The schedule has 7 × 96 = 672 quarter-hour values, which is 96 per day for a week.
            int[] values = new int[7 * 96];
            // Only the first value and the last one (6 × 96 + 95 = 671) are set, so reading them
            // back shows the order is kept end to end.
            values[0] = 1;
            values[6 * 96 + 95] = -1;
            sched.ScheduleValues = values;
            sched.Store();
            PWScheduleItem.Set(appl, sched.Id, 50);
            return appl;
        }

        private static void AssertSetup(PWAppliance appl, string ncMac)
        {
            Assert.Equal(ncMac, appl.Module.MACAddress);
            Assert.Equal("Home", appl.Module.Network.Name);
            Assert.Equal(appl.Module.Network.MC.Network, appl.Module.Network);
            Assert.Equal("Kitchen", appl.Room.Name);
            PWGroup group = Assert.Single(appl.Groups);
            Assert.Equal("Lights", group.Name);
            Assert.Contains(appl, group.Appliances);
            Assert.Equal("Night", appl.ActiveSchedule.Schedule.Name);
            Assert.Equal(50, appl.ActiveSchedule.Priority);
            int[] values = appl.ActiveSchedule.Schedule.ScheduleValues;
            Assert.Equal(1, values[0]);
            Assert.Equal(-1, values[6 * 96 + 95]);
            Assert.Contains(appl, appl.ActiveSchedule.Schedule.AssignedAppliances);
            Assert.Equal("Central meter", PWValnelix.GetApplianceType(appl.Type).Title);
        }

        [Fact]
        public void ApplianceWithModuleGroupRoomAndScheduleIsStoredAndReadBack()
        {
            using (TestDatabase db = TestDatabase.FromTemplate())
            {
                int id = Setup("000D6F0000B00001", "000D6F0000B00002", "Fridge").Id;
                // Reopening makes the checks below read what was stored.
                db.Reopen();
                AssertSetup(PWAppliance.Get(id), "000D6F0000B00002");
                Assert.Equal("000D6F0000B00002", PWNetwork.GetByAddress("000D6F0000B00001").NC.MACAddress);
            }
        }

        [Fact]
        public void FullExportThenFullImportGivesTheSameObjects()
        {
            // The file name is unique in the temp folder, and finally deletes it even when an
            // assertion fails.
            string file = Path.Combine(Path.GetTempPath(), "valnelix-" + Guid.NewGuid().ToString("N") + ".exp");
            try
            {
                int id;
                using (TestDatabase db = TestDatabase.FromAccessStandIn())
                {
                    id = Setup("000D6F0000B00011", "000D6F0000B00012", "Fridge").Id;
                    // The 15-minute table has to exist before a 15-minute log is stored.
                    PWMinuteLog.AlterTable(15);
                    PWMinuteLog log = PWMinuteLog.Get(PWAppliance.Get(id).ModuleId, DateTime.Today, 15);
                    log.Set(15, 0.25);
                    log.Store();
                    // The export comes from the Access dialect and is imported into the template
                    // database.
                    PWValnelix.FullExport(file, null);
                }
                using (TestDatabase db = TestDatabase.FromTemplate())
                {
                    int calls = 0;
                    PWValnelix.FullImport(file, (length, progress, pct) => { calls++; return true; });
                    Assert.True(calls > 0);
                    // The full import keeps the exported ids.
                    PWAppliance appl = PWAppliance.Get(id);
                    Assert.Equal("Fridge", appl.Name);
                    AssertSetup(appl, "000D6F0000B00012");
                    List<System.Collections.Hashtable> rows = PWMinuteLog.GetData(new List<PWAppliance> { appl }, DateTime.Today, DateTime.Today, 0, 15);
                    Assert.Equal(0.25, (double)Assert.Single(rows)["m15"], 6);
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void MergeFollowsTheImportSettings()
        {
            string file = Path.Combine(Path.GetTempPath(), "valnelix-" + Guid.NewGuid().ToString("N") + ".exp");
            try
            {
                using (TestDatabase target = TestDatabase.FromTemplate())
                {
                    // the database merged into, with other ids than the exported one
                    PWModule first = PWModule.Get(0);
                    first.MACAddress = "000D6F0000B00029";
                    first.Type = PWModule.TYPE_NR;
                    first.Store();
                    PWNetwork empty = PWNetwork.Get(0);
                    empty.Name = "Empty";
                    empty.Store();
                    Setup("000D6F0000B00021", "000D6F0000B00022", "Fridge");

                    using (TestDatabase source = TestDatabase.FromTemplate())
                    {
                        Setup("000D6F0000B00021", "000D6F0000B00022", "Fridge");
                        PWModule other = PWModule.Get(0);
                        other.MACAddress = "000D6F0000B00023";
                        other.Type = PWModule.TYPE_NR;
                        other.Store();
                        // Home is the only network in the source.
                        PWNetwork.List[0].AddModule(other);
                        PWValnelix.Export(file, null);
                    }

                    // Disposing the source closes the database, so the target is opened again
                    // before the import.
                    target.Reopen();
                    // Every option not set below stays false.
                    PWValnelix.ImportSettings settings = default(PWValnelix.ImportSettings);
                    settings.NetworksIgnoreDuplicates = true;
                    settings.NetworksMergeModules = true;
                    settings.ModulesIgnoreDuplicates = true;
                    settings.IgnoreUuid = true;
                    settings.MergeDuplicateRooms = true;
                    settings.DuplicateNamePrefix = "B-";
                    List<string> messages = new List<string>();
                    PWValnelix.Import(file, settings, null, (msg, args) => messages.Add(string.Format(msg, args)));

                    // the same network (found by its coordinator) and modules; the new module joins it
                    Assert.Equal(2, PWNetwork.List.Count);
                    PWNetwork netw = PWNetwork.GetByName("Home");
                    // Home holds its coordinator, its NC and the module added from the source.
                    Assert.Equal(3, netw.Modules.Count);
                    // That is the target's own NR module plus the three in Home.
                    Assert.Equal(4, PWModule.List.Count);
                    // rooms merged by name, groups and appliances added, renamed with the prefix
                    Assert.Single(PWRoom.List);
                    // Names() sorts ordinally, so "B-" comes first.
                    Assert.Equal(new[] { "B-Lights", "Lights" }, Names(PWGroup.List));
                    Assert.Equal(new[] { "B-Fridge", "Fridge" }, Names(PWAppliance.List));
                    Assert.Equal(2, PWRoom.List[0].Appliances.Count);
                    PWAppliance b = PWAppliance.GetByName("B-Fridge");
                    Assert.Equal("B-Lights", b.Groups[0].Name);
                    Assert.Equal("B-Night", b.ActiveSchedule.Schedule.Name);
                    // One module is added (B00023), and two are already there (the coordinator and
                    // the NC).
                    Assert.Contains("Module: 1 added, 2 already there", messages);
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// The names are sorted so the comparison does not depend on list order.
        /// </summary>
        private static string[] Names<T>(IList<T> list) where T : PWClassObject
        {
            List<string> l = new List<string>();
            foreach (T o in list) l.Add(o.Name);
            l.Sort(StringComparer.Ordinal);
            return l.ToArray();
        }
    }
}
