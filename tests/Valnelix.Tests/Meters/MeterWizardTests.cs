using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using LanmeNex;
using Valnelix.Core;
using Valnelix.Core.Gateways;
using Valnelix.Core.Meters;
using Valnelix.Dal;
using Valnelix.ExternalDevices.Helpers;
using Valnelix.ExternalDevices.Protocols.ModBus;
using Valnelix.Settings;
using Xunit;

namespace Valnelix.Tests.Meters
{
    /// <summary>
    /// The meter wizard (CalberixMeters) as its pages join it: an Ethernet module with its type,
    /// a Modbus meter with its type and its test reading from the meter stand-in, and the finish
    /// of the meter tree, which stores them in the database.
    /// </summary>
    [Collection("Database")]
    public class MeterWizardTests : IDisposable
    {
        /// <summary>
        /// Built with 1, the bus address that AddModbusMeter types into the meter page.
        /// </summary>
        private readonly ExternalDevices.ModbusMeterStandIn _standIn = new ExternalDevices.ModbusMeterStandIn(1);
        private readonly MeterFolder _f = new MeterFolder();
        private readonly List<MainForm> _wizards = new List<MainForm>();
        private readonly List<Exception> _errors = new List<Exception>();

        public MeterWizardTests()
        {
            // Application.ThreadException is static. Errors raised in the wizard's handlers while
            // messages are pumped land in _errors and fail the test in Dispose.
            Application.ThreadException += Application_ThreadException;
        }

        /// <summary>
        /// Exceptions of the wizard's event handlers; the test host has no entry assembly, whose
        /// build date the version label shows.
        /// </summary>
        private void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            // Only failures from the version label are let through; any other handler exception is
            // kept.
            if (!e.Exception.StackTrace.Contains("ApplicationBuildDateUTC"))
                _errors.Add(e.Exception);
        }

        public void Dispose()
        {
            // The handler is removed first. Otherwise the static event keeps this instance alive
            // and collects errors from later tests.
            Application.ThreadException -= Application_ThreadException;
            foreach (MainForm wizard in _wizards) wizard.Dispose();
            PWCore.StopThreads();
            _f.Dispose();
            _standIn.Dispose();
            // The assert comes last, so a recorded error cannot skip any of the cleanup above.
            Assert.Empty(_errors);
        }

        #region driving the pages
        private static void Pump()
        {
            // Several passes, because a message handled in one pass can post more messages for the
            // next.
            for (int i = 0; i < 10; i++) Application.DoEvents();
        }

        /// <summary>
        /// GetField with NonPublic does not return private fields declared on base classes, so each
        /// type up the chain is asked in turn.
        /// </summary>
        private static T Field<T>(object o, string name)
        {
            for (Type t = o.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo fi = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (fi != null) return (T)fi.GetValue(o);
            }
            // Reached only when no type in the chain declares the field.
            throw new MissingFieldException(o.GetType().Name, name);
        }

        private static void Click(object page, string handler)
        {
            // Calls the handler as a button click would, with a null sender and empty args, so the
            // handler must not rely on its sender. An exception inside it arrives wrapped in
            // TargetInvocationException.
            page.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(page, new object[] { null, EventArgs.Empty });
            Pump();
        }

        /// <summary>The meter wizard as the main program starts it from its settings (child form: the meter tree first).</summary>
        private MainForm Open()
        {
            MainForm wizard = new MainForm(true);
            _wizards.Add(wizard);
            wizard.Show();
            Pump();
            Assert.True(wizard.pgModulesTreePage.Visible);
            return wizard;
        }

        /// <summary>New Ethernet module on the tree; a new module type (brand, model) for it; host and port; a name if given; saved.</summary>
        private static void AddEthernetModule(MainForm wizard, int port, string name = null)
        {
            Click(wizard.pgModulesTreePage, "btNewModule_Click");
            Assert.True(wizard.pgEthernetModulePage.Visible);
            Click(wizard.pgEthernetModulePage, "btEditTypes_Click");
            Assert.True(wizard.pgEthernetModuleTypePage.Visible);
            // The type is named brand-model, here "Acme-GW1", as the tests look it up.
            Field<ComboBox>(wizard.pgEthernetModuleTypePage, "cbBrandName").Text = "Acme";
            Field<TextBox>(wizard.pgEthernetModuleTypePage, "tbModelType").Text = "GW1";
            Click(wizard.pgEthernetModuleTypePage, "btSave_Click");
            Assert.True(wizard.pgEthernetModulePage.Visible);
            Field<TextBox>(wizard.pgEthernetModulePage, "tbHost").Text = "127.0.0.1";
            Field<Valnelix.UI.Controls.PWNumberBox>(wizard.pgEthernetModulePage, "tbPort").Value = port;
            if (name != null) Field<TextBox>(wizard.pgEthernetModulePage, "tbName").Text = name;
            Click(wizard.pgEthernetModulePage, "btSave_Click");
            Assert.True(wizard.pgModulesTreePage.Visible);
        }

        /// <summary>New meter on the tree; a new meter type with the stand-in's registers; its address and Ethernet module.</summary>
        private static ModbusMeterPageFields AddModbusMeter(MainForm wizard)
        {
            Click(wizard.pgModulesTreePage, "btNewMeter_Click");
            Assert.True(wizard.pgModbusMeterPage.Visible);
            Click(wizard.pgModbusMeterPage, "btEditTypes_Click");
            Assert.True(wizard.pgModbusMeterTypePage.Visible);
            object pg = wizard.pgModbusMeterTypePage;
            Click(pg, "btNew_Click");
            Field<ComboBox>(pg, "cbBrandName").Text = "Acme";
            Field<TextBox>(pg, "tbModelType").Text = "E3";
            Field<TextBox>(pg, "tbCurrentUsageAddress").Text = "2";
            Field<TextBox>(pg, "tbCurrentUsageLength").Text = "2";
            // ToString uses the current culture, so the page reads the decimal separator it
            // expects.
            Field<TextBox>(pg, "tbCurrentUsageMultiplier").Text = (0.001).ToString();
            // A UInt32 spans two 16-bit registers, hence length 2. Total usage takes registers 0–1
            // and current usage 2–3, so the two do not overlap.
            Field<ComboBox>(pg, "cbCurrentUsageType").SelectedItem = "UInt32";
            Field<TextBox>(pg, "tbTotalUsageAddress").Text = "0";
            Field<TextBox>(pg, "tbTotalUsageLength").Text = "2";
            Field<TextBox>(pg, "tbTotalUsageMultiplier").Text = (0.01).ToString();
            Field<ComboBox>(pg, "cbTotalUsageType").SelectedItem = "UInt32";
            Click(pg, "btSave_Click");
            Assert.True(wizard.pgModbusMeterPage.Visible);

            ModbusMeterPageFields f = new ModbusMeterPageFields(wizard.pgModbusMeterPage);
            // Saving the type selects it on the meter page under the name "Acme-E3".
            Assert.Equal("Acme-E3", ((ModBusSettings)f.Model.SelectedItem).Name);
            f.Name.Text = "Kitchen";
            f.Address.Text = "1";
            // Index 1 is the Ethernet module added before. The saved meter's parent is later
            // checked against it.
            f.Module.SelectedIndex = 1;
            return f;
        }

        private class ModbusMeterPageFields
        {
            public readonly TextBox Name, Address, Power, Energy;
            public readonly ComboBox Model, Module;

            public ModbusMeterPageFields(object page)
            {
                Name = Field<TextBox>(page, "tbName");
                Address = Field<TextBox>(page, "tbAddress");
                Power = Field<TextBox>(page, "tbPowerValue");
                Energy = Field<TextBox>(page, "tbEnergyValue");
                Model = Field<ComboBox>(page, "cbModel");
                Module = Field<ComboBox>(page, "cbEthernetModule");
            }
        }
        #endregion

        [Theory]
        [InlineData(null)]
        [InlineData("Hall")]
        public void AnEthernetModuleIsAddedWithItsTypeHostAndPort(string name)
        {
            MainForm wizard = Open();
            AddEthernetModule(wizard, _standIn.Port, name);

            MeterWizardData data = (MeterWizardData)wizard.WizardData;
            EthernetSettings type = WizardUtils.GetEthernetSettingByName(data.ModuleSettingsXmlDoc, "Acme-GW1");
            Assert.NotNull(type);
            // The "_unassigned_meters" entry is skipped; the module added here is the other one.
            EthernetDevice module = WizardUtils.GetWizardEthernetDevices(data.MetersXmlDoc).Find(d => d.Name != "_unassigned_meters");
            Assert.Equal("127.0.0.1", module.Host);
            Assert.Equal(_standIn.Port, module.Port);
            Assert.Equal(type.Guid, module.ModelGuid);
            // A new module is named after its type, host and port, unless a name is typed.
            Assert.Equal(name ?? "GW1@127.0.0.1:" + _standIn.Port, module.Name);
            // The tree shows it.
            TreeView tree = Field<TreeView>(wizard.pgModulesTreePage, "tvEthernetModules");
            Assert.Contains(module, new List<TreeNode>(Enumerate(tree.Nodes)).ConvertAll(n => n.Tag));
        }

        /// <summary>
        /// Depth first, with each node before its children, so nodes at every level are found.
        /// </summary>
        private static IEnumerable<TreeNode> Enumerate(TreeNodeCollection nodes)
        {
            foreach (TreeNode n in nodes)
            {
                yield return n;
                foreach (TreeNode c in Enumerate(n.Nodes)) yield return c;
            }
        }

        [Fact]
        public void AModbusMeterIsAddedWithItsTypeAndItsTestReadsTheMeter()
        {
            MainForm wizard = Open();
            AddEthernetModule(wizard, _standIn.Port);
            ModbusMeterPageFields f = AddModbusMeter(wizard);

            Click(wizard.pgModbusMeterPage, "btTest_Click");
            DateTime until = DateTime.Now.AddSeconds(20);
            // "?" and an empty text mean the test reading has not arrived yet. After 20 s the loop
            // gives up and the asserts below fail on those texts.
            while ((f.Power.Text == "?" || f.Energy.Text == "?" || f.Energy.Text == "") && DateTime.Now < until)
            {
                Thread.Sleep(50);
                Pump();
            }
            // The stand-in's meter: some kWh used (1000 to 10000 at its start) and a load in W.
            Assert.Matches(@"^\d* W$", f.Power.Text);
            // The separator depends on the culture used to format the number, so both '.' and ','
            // are accepted.
            Assert.Matches(@"^\d+([.,]\d+)? kWh$", f.Energy.Text);
            Assert.InRange(double.Parse(f.Energy.Text.Split(' ')[0]), 1000, 20000);

            Click(wizard.pgModbusMeterPage, "btSave_Click");
            Assert.True(wizard.pgModulesTreePage.Visible);
            MeterWizardData data = (MeterWizardData)wizard.WizardData;
            ModBusDevice meter = new List<ModBusDevice>(WizardUtils.GetModBusDevices(data.MetersXmlDoc)).Find(m => m.Name == "Kitchen");
            Assert.Equal(1, meter.ModBusAddress);
            Assert.Equal("GW1@127.0.0.1:" + _standIn.Port, meter.Parent.Name);
            Assert.Equal(WizardUtils.GetModBusSettingByName(data.MeterSettingsXmlDoc, "Acme-E3").Guid, meter.ModelGuid);
        }

        [Fact]
        public void FinishingTheMeterTreeStoresTheModuleWithItsMeters()
        {
            MainForm wizard = Open();
            AddEthernetModule(wizard, _standIn.Port);
            AddModbusMeter(wizard);
            Click(wizard.pgModbusMeterPage, "btSave_Click");
            // Leaving the tree page writes the gateway and its meters into the database. The
            // module configuration page comes next.
            wizard.ToNextPage();
            Assert.True(wizard.pgConfigureModulePage.Visible);

            List<PWGateway> gateways = PWGateway.ListByType("modbus");
            Assert.Single(gateways);
            PWGateway gw = gateways[0];
            Assert.Equal("127.0.0.1", gw.Host);
            Assert.Equal(_standIn.Port, gw.Port);
            Assert.Single(gw.Modules);
            PWModule mod = gw.Modules[0];
            Assert.Equal("Kitchen", mod.Name);
            ModbusMeter meter = ModbusMeter.Get(mod);
            Assert.Equal(1, meter.BusAddress);
            // The meter's type comes from the types file the wizard wrote.
            ModBusSettings type = (ModBusSettings)meter.Settings;
            Assert.Equal("Acme-E3", type.Name);
            Assert.Equal(2, type.PowerUsageRegister);

            // A new wizard shows what was stored; a second finish keeps it as it is.
            wizard.Close();
            wizard = Open();
            MeterWizardData data = (MeterWizardData)wizard.WizardData;
            EthernetDevice module = WizardUtils.GetWizardEthernetDevices(data.MetersXmlDoc).Find(d => d.Name != "_unassigned_meters");
            // The wizard's module carries the stored gateway's UUId, so finishing again updates
            // that gateway and adds no second one.
            Assert.Equal(gw.UUId, module.Guid);
            Assert.Equal("Kitchen", module.ModBusDevices[0].Name);
            wizard.ToNextPage();
            Assert.Single(PWGateway.ListByType("modbus"));
            Assert.Single(PWModule.ListByType(Definitions.ModBusMeter));
        }

        [Fact]
        public void AModuleDeletedOnTheTreeIsDeletedOnFinishAndItsMetersStayUnassigned()
        {
            MainForm wizard = Open();
            AddEthernetModule(wizard, _standIn.Port);
            AddModbusMeter(wizard);
            Click(wizard.pgModbusMeterPage, "btSave_Click");
            wizard.ToNextPage();
            Assert.Single(PWGateway.ListByType("modbus"));
            // Back on the tree page after the first finish, with the stored module still listed.
            wizard.GoBack();
            Assert.True(wizard.pgModulesTreePage.Visible);

            TreeView tree = Field<TreeView>(wizard.pgModulesTreePage, "tvEthernetModules");
            // The module's node is selected so the delete handler acts on it.
            tree.SelectedNode = new List<TreeNode>(Enumerate(tree.Nodes)).Find(n => n.Tag is EthernetDevice && ((EthernetDevice)n.Tag).Name != "_unassigned_meters");
            Click(wizard.pgModulesTreePage, "btDeleteModule_Click");
            wizard.ToNextPage();

            Assert.Empty(PWGateway.ListByType("modbus"));
            List<PWModule> meters = PWModule.ListByType(Definitions.ModBusMeter);
            Assert.Single(meters);
            Assert.Equal("Kitchen", meters[0].Name);
            // A meter with no gateway is what is left of an unassigned meter.
            Assert.Null(meters[0].Gateway);
        }

        [Fact]
        public void AssigningMetersGivesTheStoredMeterItsAppliance()
        {
            MainForm wizard = Open();
            AddEthernetModule(wizard, _standIn.Port);
            AddModbusMeter(wizard);
            Click(wizard.pgModbusMeterPage, "btSave_Click");
            wizard.ToNextPage();
            ListView meters = wizard.pgConfigureModulePage.lvModules;
            Assert.Single(meters.Items);
            // Column 1 holds the meter's name; the item's own text becomes the name of the
            // appliance it gets.
            Assert.Equal("Kitchen", meters.Items[0].SubItems[1].Text);
            meters.Items[0].Text = "Kitchen meter";
            wizard.ToNextPage();
            Assert.True(wizard.pgFinishPage.Visible);

            PWModule mod = PWModule.ListByType(Definitions.ModBusMeter)[0];
            Assert.Equal("Kitchen meter", mod.Appliance.Name);
        }
    }
}
