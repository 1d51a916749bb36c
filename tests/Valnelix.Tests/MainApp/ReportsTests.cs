using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Valnelix.Core;
using Valnelix.Dal;
using Valnelix.Tests.Core;
using Valnelix.UI.Special;
using Valnelix.Util;
using Xunit;
using ZenmeVio;
using ZenmeVio.Controls;

namespace Valnelix.Tests.MainApp
{
    /// <summary>
    /// The reports screen of the main application (GraphsPanel) as the window shows it first.
    /// </summary>
    [Collection("Database")]
    public class ReportsTests
    {
        /// <summary>
        /// Each pass runs the pending window messages on this thread, so the form's handlers and
        /// timers get to run. The last check happens after the deadline, so a condition met on the
        /// final pass still counts.
        /// </summary>
        private static bool PumpUntil(Func<bool> done, int ms)
        {
            DateTime until = DateTime.Now.AddMilliseconds(ms);
            while (!done() && DateTime.Now < until)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
            return done();
        }

        /// <summary>
        /// Counts matching nodes at every depth. Tag is typed object, so == compares references: a
        /// node counts only if it holds this very instance.
        /// </summary>
        private static int CountNodes(TreeNodeCollection nodes, object tag)
        {
            int n = 0;
            foreach (TreeNode node in nodes)
                n += (node.Tag == tag ? 1 : 0) + CountNodes(node.Nodes, tag);
            return n;
        }

        private static PWPowerModuleLog.PowerLogEntry Entry(int index, DateTime date, double kwh)
        {
            PWPowerModuleLog.PowerLogEntry e = new PWPowerModuleLog.PowerLogEntry();
            e.index = index;
            e.logDate = date;
            e.usagekWh = kwh;
            e.valid = true;
            return e;
        }

        /// <summary>
        /// A confirmed install with a tariff and an appliance "Heater" that used 0.5 kWh at 3:00
        /// and 1 kWh at 10:00 yesterday.
        /// </summary>
        private static PWAppliance LoggedAppliance()
        {
            PWSetting confirmed = PWSetting.GetByName("ConfirmedV2");
            confirmed.Bool = true;
            PWTariff tariff = PWTariff.Get(0);
            tariff.Name = "Electricity";
            tariff["TariffType"] = (int)PWEnum.LogDataType.Electricity;
            // The start date lies well before yesterday, so this tariff applies to both entries.
            tariff["StartDate"] = new DateTime(2000, 1, 1);
            tariff["Tariff"] = 0.2;
            tariff["PeakTariff"] = 0.3;
            // Peak runs from 8 to 19, so the 3:00 entry falls off peak and the 10:00 entry falls
            // in peak. That gives both usage colours something to draw.
            tariff["FirstPeakHour"] = 8;
            tariff["LastPeakHour"] = 19;
            tariff["PeakDays"] = "1234567";
            tariff.Store();

            PWModule mod = PWModule.Get(0);
            mod.MACAddress = "000D6F0000C00001";
            mod.Type = PWModule.TYPE_NC;
            mod.Store();
            PWAppliance appl = PWAppliance.Get(0);
            appl.Name = "Heater";
            appl.Store();
            mod.AddAppliance(appl);
            DateTime day = DateTime.Today.AddDays(-1);
            mod.ProcessEntries(new List<PWModuleLog.LogEntry> { Entry(40, day.AddHours(3), 0.5), Entry(41, day.AddHours(10), 1.0) }, 10, true);
            return appl;
        }

        [Fact]
        public void ReportsScreenDrawsTheLoggedUsageOfTheSelectedAppliance()
        {
            using (CoreFolder folder = new CoreFolder())
            {
                folder.OpenNewDatabase("main.db3");
                PWAppliance appl = LoggedAppliance();

                using (MainForm form = new MainForm())
                {
                    form.Show();
                    Application.DoEvents();
                    PWLevelTreeView tree = (PWLevelTreeView)form.Controls.Find("tvAppliances", true)[0];
                    GraphControl chart = (GraphControl)form.Controls.Find("gcChart", true)[0];
                    Assert.True(tree.Visible);
                    Assert.Equal("Usage", form.Controls.Find("cbViewType", true)[0].Text);
                    // The appliance is in the tree's "Appliances" branch, under its type's node;
                    // selecting it redraws.
                    TreeNode node = PWLevelTreeView.FindNode(tree, appl);
                    // The appliance's node sits under its type's node, which sits under the node
                    // named "appliances".
                    Assert.Equal("appliances", node.Parent.Parent.Name);
                    tree.SelectedNode = node;
                    Assert.Same(appl, Assert.Single(tree.GetAppliances(tree.SelectedNode)));

                    // The image may first appear some time after the selection. Pumping for up to
                    // 10 s lets the chart finish its work.
                    Assert.True(PumpUntil(() => chart.Image != null, 10000));
                    // The condition is never true, so this just runs the message loop for the full
                    // 1.5 s. Any redraw still pending after the first image completes before the
                    // pixels are read.
                    PumpUntil(() => false, 1500);
                    Bitmap image = (Bitmap)chart.Image;
                    // Same size as the control, so the image is the whole chart.
                    Assert.Equal(chart.ClientSize, image.Size);
                    // The usage is drawn in the usage colours (off-peak, peak) of the default scheme.
                    int usage = 0;
                    for (int x = 0; x < image.Width; x++)
                        for (int y = 0; y < image.Height; y++)
                        {
                            // The mask drops the alpha byte, so only the RGB value is compared
                            // with the two colours.
                            int rgb = image.GetPixel(x, y).ToArgb() & 0xFFFFFF;
                            if (rgb == 0xA42221 || rgb == 0xF15A22)
                                usage++;
                        }
                    // More than 20 pixels are required, so a few stray pixels that happen to share
                    // a usage colour do not pass.
                    Assert.True(usage > 20, "no usage drawn");
                    form.Close();
                }
            }
        }

        [Fact]
        public void ApplianceMovedToAnotherRoomMovesInTheReportsTree()
        {
            using (CoreFolder folder = new CoreFolder())
            {
                folder.OpenNewDatabase("main.db3");
                PWAppliance appl = LoggedAppliance();
                PWRoom kitchen = PWRoom.Get(0);
                kitchen.Name = "Kitchen";
                kitchen.Store();
                PWRoom hall = PWRoom.Get(0);
                hall.Name = "Hall";
                hall.Store();
                appl.Room = kitchen;

                using (MainForm form = new MainForm())
                {
                    form.Show();
                    Application.DoEvents();
                    PWLevelTreeView tree = (PWLevelTreeView)form.Controls.Find("tvAppliances", true)[0];
                    // Before the move, the tree places the appliance under the kitchen.
                    Assert.Same(kitchen, tree.GetParentRoom(appl));

                    appl.Room = hall;
                    // The tree follows the update asynchronously, so the test pumps until the new
                    // room shows.
                    PWCore.OnApplianceUpdate(appl);
                    Assert.True(PumpUntil(() => tree.GetParentRoom(appl) == hall, 5000));
                    // Out of the kitchen: only the appliances branch and the hall show it.
                    Assert.Equal(2, CountNodes(tree.Nodes, appl));
                    form.Close();
                }
            }
        }
    }
}
