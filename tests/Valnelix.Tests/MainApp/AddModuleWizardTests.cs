using System;
using System.Diagnostics;
using System.Windows.Forms;
using Valnelix.Core;
using Valnelix.Dal;
using Valnelix.Settings;
using Valnelix.Tests.Core;
using Xunit;
using ZenmeVio.Wizards;

namespace Valnelix.Tests.MainApp
{
    /// <summary>
    /// The main application's add-module wizard on the network of the stick stand-in.
    /// </summary>
    [Collection("Database")]
    public class AddModuleWizardTests
    {
        /// <summary>
        /// The message loop is pumped on this thread so the wizard's timers and events run while
        /// the test waits. done() is checked once more after the deadline, so a condition met at
        /// the last moment still passes.
        /// </summary>
        private static bool Pump(Func<bool> done, int seconds)
        {
            DateTime until = DateTime.Now.AddSeconds(seconds);
            while (!done() && DateTime.Now < until)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
            return done();
        }

        // B207 and B208 are Circles in reach, outside the network: they join. B202 and B203 are
        // Circles of the network already, which don't join again: they answer when asked.
        [Theory]
        [InlineData("B207", "B208")]
        [InlineData("B202", "0012A1000000B203")]
        public void TwoModulesAreAddedByTheirIDsAndGetTheirAppliances(string first, string second)
        {
            string portName;
            // The port name is added to the settings' port list, so it is removed again in
            // finally.
            Process standIn = Valnelix.Tests.Stick.StickFixture.StartStandIn(out portName);
            try
            {
                using (CoreFolder folder = new CoreFolder())
                using (Form owner = new Form())
                {
                    folder.OpenNewDatabase("main.db3");
                    // The wizard offers only open networks; with none it would have nothing to add
                    // modules to.
                    PWCore.OpenAllNetworks();
                    AddModuleWizardForm wizard = new AddModuleWizardForm(owner);
                    wizard.Show();
                    Assert.True(Pump(() => wizard.pgEnterIDsPage.Visible, 10));
                    // Time given to the modules to answer before the wizard gives up on them.
                    wizard.pgEnterIDsPage.WaitSeconds = 30;
                    // The IDs go one per line. A short ID and a full 16-character address are both
                    // accepted.
                    wizard.pgEnterIDsPage.tbIDs.Text = first + "\r\n" + second;
                    wizard.ToNextPage();
                    Assert.True(Pump(() => wizard.pgConfigureModulePage.Visible, 60), "the modules were found");
                    foreach (ListViewItem item in wizard.pgConfigureModulePage.lvModules.Items)
                        item.Text = "Lamp " + ((PWModule)item.Tag).MACAddress.Substring(12);
                    wizard.ToNextPage();
                    Assert.True(wizard.pgConfigureSedPage.Visible);
                    wizard.ToNextPage();
                    Assert.True(wizard.pgFinishPage.Visible);
                    foreach (string id in new string[] { first, second })
                    {
                        // Both ID forms end in the same four characters, so each is rebuilt into
                        // the full address from them.
                        PWModule mod = PWModule.GetByAddress("0012A1000000" + id.Substring(id.Length - 4));
                        Assert.True(mod.Online);
                        Assert.Equal(PWModule.TYPE_NR, mod.Type);
                        Assert.Equal(wizard.Network.Id, mod.Network.Id);
                        Assert.Equal("Lamp " + id.Substring(id.Length - 4), mod.Appliance.Name);
                    }
                    wizard.Close();
                }
            }
            finally
            {
                PWSettings.ComPortNames.Remove(portName);
                // Kill on a process that has already exited throws, hence the check.
                if (!standIn.HasExited) standIn.Kill();
                standIn.Dispose();
            }
        }
    }
}
