using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using ValdeTor;
using ValdeTor.Pages;
using Valnelix.Core;
using Valnelix.Core.Threads;
using Valnelix.Dal;
using Valnelix.Net;
using Valnelix.Settings;
using Valnelix.Tests.Core;
using Xunit;

namespace Valnelix.Tests.Config
{
    /// <summary>
    /// The configuration wizard's jobs through its own pages, as its MainForm joins them, on a new
    /// database.
    /// </summary>
    [Collection("Database")]
    public class ConfigWizardTests : IDisposable
    {
        private readonly CoreFolder _folder = new CoreFolder();
        private readonly MainForm _wizard;
        private Process _stick;
        private string _portName;

        public ConfigWizardTests()
        {
            // The database is opened before the wizard is made, and each test instance has its own
            // folder.
            _folder.OpenNewDatabase("EnergyManagerData.db3");
            _wizard = new MainForm();
            // The handler is attached before Show, so exceptions from handlers that run while the
            // wizard shows are caught too. They fail the test in Dispose, after cleanup.
            Application.ThreadException += Application_ThreadException;
            _wizard.Show();
            Pump(() => _wizard.pgWelcomePage.Visible, 5);
        }

        private readonly List<Exception> _errors = new List<Exception>();

        /// <summary>
        /// Exceptions of the wizard's event handlers; the test host has no entry assembly, whose
        /// build date the version label shows.
        /// </summary>
        private void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            // Only exceptions whose stack passes through the build-date lookup are ignored.
            if (!e.Exception.StackTrace.Contains("ApplicationBuildDateUTC"))
                _errors.Add(e.Exception);
        }

        public void Dispose()
        {
            Application.ThreadException -= Application_ThreadException;
            _wizard.Close();
            _wizard.Dispose();
            // Only the network tests start the stick. Their networks, found MCs and port name are
            // removed so the next test starts without them.
            if (_stick != null)
            {
                foreach (PWNetwork netw in PWCore.OpenNetworks.ToArray())
                    PWCore.CloseNetwork(netw);
                ScanPortsThread.FoundMCs.Clear();
                PWSettings.ComPortNames.Remove(_portName);
                if (!_stick.HasExited) _stick.Kill();
                _stick.Dispose();
            }
            // These send switches are set by command-line parsing in one test and are static.
            PWSettings.DoNotSendInfo = PWSettings.DoNotSendData = false;
            _folder.Dispose();
            // This assert comes last, so a handler error is reported only after all cleanup has
            // run.
            Assert.Empty(_errors);
        }

        /// <summary>Runs the message loop until done() or the time is up; false when it is up.</summary>
        private static bool Pump(Func<bool> done, int seconds)
        {
            // DoEvents keeps the wizard's messages handled while the test waits on the same
            // thread. A timeout returns false, so the caller asserts with its own message.
            DateTime until = DateTime.Now.AddSeconds(seconds);
            while (!done())
            {
                if (DateTime.Now > until)
                    return false;
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return true;
        }

        /// <summary>The stick stand-in on a free port, reached through the port names of the settings.</summary>
        private void StartStick()
        {
            _stick = Valnelix.Tests.Stick.StickFixture.StartStandIn(out _portName);
        }

        /// <summary>The network page scans the ports and offers the network found; Next takes it.</summary>
        private PWNetwork FindNetwork()
        {
            StartStick();
            _wizard.GotoPage("SelectNetworkPage");
            // Scanning the ports may take up to 90 s.
            Assert.True(Pump(() => _wizard.pgSelectNetworkPage.lbNetworks.Items.Count > 0, 90), "a network is found");
            _wizard.ToNextPage();
            Assert.True(_wizard.pgEnterIDsPage.Visible);
            // The network taken by Next is carried in the wizard's data.
            return ((ConfigWizardData)_wizard.WizardData).Network;
        }

        [Fact]
        public void LicenceIsRefusedAndThePageSaysSo()
        {
            using (Portal.ServersStandIn portal = new Portal.ServersStandIn("portal", "0", _folder.File("updates"), _folder.File("kept")))
            {
                string validationUrl = PWSettings.ValidationUrl;
                PWLicense license = PWPortal.License;
                // The portal address and the licence are static, so the finally block restores
                // both.
                PWSettings.ValidationUrl = portal.Url("portal");
                try
                {
                    EnterLicensePage page = _wizard.pgEnterLicense;
                    _wizard.ToNextPage();
                    Assert.True(page.Visible);

                    // A key of the wrong form doesn't get to the portal.
                    page.tbKey.Text = "LE-1234";
                    _wizard.ToNextPage();
                    Assert.True(page.Visible);
                    Assert.Contains("Invalid license key", page.lbResult.Text);

                    // The licence stored is validated at the portal, which refuses it.
                    page.tbKey.Text = "";
                    Assert.True(PWPortal.StoreLicenseHash(new string('0', 64)));
                    _wizard.ToNextPage();
                    Assert.True(page.Visible);
                    Assert.Contains("License refused", page.lbResult.Text);
                    Assert.False(PWSetting.GetByName("LicenseConfirmed").Bool);
                }
                finally
                {
                    PWSettings.ValidationUrl = validationUrl;
                    PWPortal.License = license;
                }
            }
        }

        [Fact]
        public void NoSwitchPassesTheLicence()
        {
            using (Portal.ServersStandIn portal = new Portal.ServersStandIn("portal", "0", _folder.File("updates"), _folder.File("kept")))
            {
                string validationUrl = PWSettings.ValidationUrl;
                PWLicense license = PWPortal.License;
                try
                {
                    PWApplication.ParseCommandArguments(new string[] { "/donotsendinfo", "/donotsenddata", "/readonly", "/tempdatabase=x", "/validationurl=" + portal.Url("portal") });
                    Assert.True(PWPortal.StoreLicenseHash(new string('0', 64)));
                    _wizard.ToNextPage();
                    _wizard.ToNextPage();
                    Assert.True(_wizard.pgEnterLicense.Visible);
                    Assert.Contains("License refused", _wizard.pgEnterLicense.lbResult.Text);
                }
                finally
                {
                    PWSettings.ValidationUrl = validationUrl;
                    PWPortal.License = license;
                }
            }
        }

        [Fact]
        public void WithoutThePortalTheProxyAndThenManualActivationFollow()
        {
            string validationUrl = PWSettings.ValidationUrl;
            PWLicense license = PWPortal.License;
            // The proxy page may change the auto-proxy setting, so it is saved here and restored
            // in the finally block.
            bool autoProxy = Http.UseAutoProxy;
            // Nothing listens there.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            PWSettings.ValidationUrl = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            try
            {
                Assert.True(PWPortal.StoreLicenseHash(new string('0', 64)));
                _wizard.ToNextPage();
                _wizard.ToNextPage();
                Assert.True(_wizard.pgProxySettingsPage.Visible);
                _wizard.ToNextPage();
                Assert.True(_wizard.pgManuallyActivate.Visible);
                Assert.StartsWith(PWSettings.ValidationUrl + "/activate", _wizard.pgManuallyActivate.tbUrl.Text);
                // Activated elsewhere or not, the licence is validated again here and is not let through.
                _wizard.ToNextPage();
                Assert.True(_wizard.pgManuallyActivate.Visible);
                Assert.Contains("License refused", _wizard.pgManuallyActivate.lbResult.Text);
            }
            finally
            {
                PWSettings.ValidationUrl = validationUrl;
                PWPortal.License = license;
                Http.UseAutoProxy = autoProxy;
            }
        }

        [Fact]
        public void NetworkPageFindsTheNetworkOnItsPort()
        {
            PWNetwork netw = FindNetwork();
            // The network is listed by the last six digits of the MC's address, so
            // 0012A1000000B200 is shown as 00B200.
            Assert.Equal("00B200", _wizard.pgSelectNetworkPage.lbNetworks.Text);
            Assert.Equal("0012A1000000B200", netw.MC.MACAddress);
            Assert.Equal("0012A1000000B201", netw.NC.MACAddress);
        }

        [Fact]
        public void ModulesOfTheIDsJoinAndGetTheirAppliance()
        {
            PWNetwork netw = FindNetwork();
            // An ID with a hyphen is refused, and the page stays.
            _wizard.pgEnterIDsPage.tbIDs.Text = "B2-07";
            _wizard.ToNextPage();
            Assert.True(_wizard.pgEnterIDsPage.Visible);
            Assert.Contains("is not a valid ID", _wizard.Status);
            // B207 is a Circle in reach that is not in the network yet; B2FF isn't there.
            _wizard.pgEnterIDsPage.WaitSeconds = 30;
            // IDs go one per line, and a short ID stands for a full address: B2FF is
            // 0012A1000000B2FF.
            _wizard.pgEnterIDsPage.tbIDs.Text = "B207\r\nB2FF";
            _wizard.ToNextPage();
            Assert.True(Pump(() => _wizard.pgUnknownModulesPage.Visible, 60), "the unknown module is shown");
            Assert.Equal(new[] { "0012A1000000B2FF" }, _wizard.pgUnknownModulesPage.lbModules.Items.Cast<string>().ToArray());
            PWModule joined = PWModule.GetByAddress("0012A1000000B207");
            Assert.True(joined.Online);
            Assert.Equal(netw.Id, joined.Network.Id);

            _wizard.ToNextPage();
            ConfigureModulePage assign = _wizard.pgConfigureModulePage;
            Assert.True(assign.Visible);
            // The row is found through the module in its Tag, and its text becomes the appliance's
            // name.
            ListViewItem item = assign.lvModules.Items.Cast<ListViewItem>().First(i => ((PWModule)i.Tag).Id == joined.Id);
            item.Text = "Fridge";
            _wizard.ToNextPage();
            Assert.True(_wizard.pgConfigureSedPage.Visible);
            Assert.Equal("Fridge", joined.Appliance.Name);
        }

        [Fact]
        public void TariffAndPersonalInfoAreStored()
        {
            _wizard.GotoPage("TariffSetupPage");
            // ToString uses the current culture, so the text carries that culture's decimal
            // separator.
            _wizard.pgTariffSetupPage.tbTariff.Text = (0.25).ToString();
            _wizard.pgTariffSetupPage.tbPeakTariff.Text = (0.3).ToString();
            _wizard.ToNextPage();
            PWTariff tariff = PWTariff.GetByDate(DateTime.Now, PWEnum.LogDataType.Electricity);
            Assert.Equal(0.25, tariff.Tariff, 6);
            Assert.Equal(0.3, tariff.PeakTariff, 6);

            PersonalInfoPage page = _wizard.pgPersonalInfoPage;
            Assert.True(page.Visible);
            // The panel is a private field of the page, reached by reflection.
            var fields = ((ValdeTor.Controls.PersonalInfoPanel)typeof(PersonalInfoPage).GetField("ctPersonalInfo", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(page)).InfoControls;
            fields["SendInfo"].CheckBox.Checked = true;
            Assert.False(PWSettings.DoNotSendInfo);
            // With SendInfo checked, the name field can be filled in.
            Assert.True(fields["FirstName"].Enabled);
            fields["FirstName"].TextBox.Text = "Jan";
            fields["PostalCode"].TextBox.Text = "1234 AB";
            _wizard.ToNextPage();
            // Sharing the info goes on to the e-mail updates, with the postal code as that of the data.
            Assert.True(_wizard.pgEmailUpdatePage.Visible);
            Assert.True(PWPersonalInfo.GetByName("SendInfo").Bool);
            Assert.Equal("Jan", PWPersonalInfo.GetByName("FirstName").Value);
            Assert.Equal("1234 AB", PWPersonalInfo.GetByName("DataPostalCode").Value);
        }
    }
}
