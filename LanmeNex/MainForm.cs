/*
 * Drives a Modbus configuration wizard: it loads meter and Ethernet module type definitions and
 * the stored gateways and meters into XML documents, lets the pages edit them, and writes them
 * back on save. All state lives in one MeterWizardData object that this form and its base
 * WizardForm share. The Load handler needs its steps in order: it makes sure both settings files
 * exist, merges the bundled type definitions into them, saves them, builds the meters document
 * from the stored objects, and only then creates the pages. Saving stops the Modbus threads and
 * then reconciles storage with the meters document, deleting stored meters and gateways the
 * document no longer lists. The child-form flag, which ShowModal sets, leaves out the license and
 * tariff pages and starts at the modules tree.
 */
namespace LanmeNex
{
    using Valnelix.Core;
    using Valnelix.Core.Gateways;
    using Valnelix.Core.Meters;
    using Valnelix.Dal;
    using Valnelix.ExternalDevices;
    using Valnelix.ExternalDevices.Helpers;
    using Valnelix.ExternalDevices.Protocols.ModBus;
    using Valnelix.Settings;
    using Valnelix.UI;
    using Valnelix.UI.Forms;
    using Valnelix.UI.Wizard;
    using Valnelix.UI.Wizard.Controls;
    using Valnelix.UI.Wizard.Forms;
    using ValdeTor.Pages;
    using LanmeNex.Pages;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Windows.Forms;
    using System.Xml;

    public class MainForm : WizardForm
    {
        /// <summary>
        /// When true, CreatePages skips the license, proxy, activation, tariff, usage and personal
        /// info pages, so those page fields stay null, and Init starts at the modules tree.
        /// </summary>
        private bool _childForm;
        /// <summary>
        /// The same instance is assigned to base.WizardData in the constructor. It carries the file
        /// names, the three XML documents, the type filter and the Saved flag that changes the
        /// cancel prompt.
        /// </summary>
        private MeterWizardData _data;
        private IContainer components;
        internal EnterLicensePage pgEnterLicense;
        internal ManuallyActivate pgManuallyActivate;
        internal ProxySettingsPage pgProxySettingsPage;
        internal EthernetModuleTypePage pgEthernetModuleTypePage;
        internal ModbusMeterTypePage pgModbusMeterTypePage;
        internal ConfigureModulePage pgConfigureModulePage;
        internal EthernetModulePage pgEthernetModulePage;
        internal ModbusMeterPage pgModbusMeterPage;
        internal ModulesTreePage pgModulesTreePage;
        internal TariffSetupPage pgTariffSetupPage;
        internal EmailUpdatePage pgEmailUpdatePage;
        internal UsageDataPage pgUsageDataPage;
        internal PersonalInfoPage pgPersonalInfoPage;
        internal FinishPage pgFinishPage;

        /// <summary>
        /// Climbs to the top-level control so the dialog is owned by the outermost container. The
        /// storage cache is flushed on both sides of ShowDialog, which blocks until the wizard
        /// closes, so the second flush runs after all wizard changes.
        /// </summary>
        public static void ShowModal(Control parent)
        {
            // If parent itself is null, reading parent.Parent throws NullReferenceException.
            while (parent.Parent != null)
            {
                parent = parent.Parent;
            }
            PWClassObject.FlushStorageCache("AddModWiz.ShowModal()");
            new MainForm(true).ShowDialog(parent);
            PWClassObject.FlushStorageCache("AddModWiz.ShowModal()");
        }

        public MainForm(bool childform)
        {
            // InitializeComponent wires the Load, Cancel and Finish handlers. The pages are added
            // later by the Load handler, not here.
            this.InitializeComponent();
            this._data = new MeterWizardData();
            base.WizardData = this._data;
            // In the designer, Util.Init is skipped and _childForm stays false whatever was
            // passed.
            if (!base.DesignMode)
            {
                this._childForm = childform;
                Util.Init(null);
            }
        }

        /// <summary>
        /// Produces a document with one EthernetDevice entry per stored gateway of type "modbus",
        /// each listing its meters, plus a final "_unassigned_meters" entry that is written even
        /// when it is empty. SaveMeters treats that name as a pseudo gateway. Example: gateways G1
        /// with two meters and G2 with none, plus one meter with no gateway, give three
        /// SetEthernetDeviceElement calls, the last carrying that one meter.
        /// </summary>
        public XmlDocument BuildMetersXml()
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\"?><modbusmeters><ethernetdevices></ethernetdevices></modbusmeters>");
            foreach (PWGateway gateway in PWGateway.ListByType("modbus"))
            {
                ModbusGateway gateway2 = ModbusGateway.Get(gateway);
                gateway.Refresh();
                // With an "as" cast, settings is null when the gateway's settings are not
                // EthernetSettings, and the initializer below then throws. The whole build stops,
                // and in MainForm_Load the error is caught and shown in a message box.
                EthernetSettings settings = gateway2.Settings as EthernetSettings;
                EthernetDevice item = new EthernetDevice(gateway.Name)
                {
                    Guid = gateway.UUId,
                    Host = settings.Host,
                    Mode = settings.Mode,
                    Model = settings.Model,
                    ModelGuid = settings.Guid,
                    Port = settings.Port,
                    Remarks = gateway.CustomInfo,
                    SocketTimeout = settings.SocketTimeout,
                    ModBusDevices = new List<ModBusDevice>()
                };
                // Each module under the gateway is read as a Modbus meter. Parent links the device
                // back to this gateway entry.
                foreach (PWModule module in gateway.Modules)
                {
                    ModbusMeter meter = ModbusMeter.Get(module);
                    ModBusDevice device2 = new ModBusDevice(module.Name);
                    ModBusSettings settings2 = meter.Settings as ModBusSettings;
                    device2.ModBusAddress = meter.BusAddress;
                    device2.Guid = module.UUId;
                    device2.Model = settings2.Model;
                    device2.ModelGuid = settings2.Guid;
                    // Parent is set on each meter so the meter refers back to its gateway entry.
                    device2.Parent = item;
                    device2.Remarks = module.CustomInfo;
                    item.ModBusDevices.Add(device2);
                }
                WizardUtils.SetEthernetDeviceElement(item, document);
            }
            EthernetDevice device3 = new EthernetDevice("_unassigned_meters");
            // Meters that have a gateway are skipped here because the loop above already emitted
            // the ones under "modbus" gateways, so those meters are not listed twice.
            foreach (PWModule module2 in PWModule.ListByType(Definitions.ModBusMeter))
            {
                if (module2.Gateway == null)
                {
                    ModbusMeter meter2 = ModbusMeter.Get(module2);
                    ModBusDevice device4 = new ModBusDevice(module2.Name);
                    ModBusSettings settings3 = meter2.Settings as ModBusSettings;
                    device4.ModBusAddress = meter2.BusAddress;
                    device4.Guid = module2.UUId;
                    device4.Model = settings3.Model;
                    device4.ModelGuid = settings3.Guid;
                    device4.Parent = device3;
                    device4.Remarks = module2.CustomInfo;
                    device3.ModBusDevices.Add(device4);
                }
            }
            WizardUtils.SetEthernetDeviceElement(device3, document);
            return document;
        }

        /// <summary>
        /// Adds pages in navigation order. They share the same colour, location, padding and
        /// 500x270 size, except that ConfigureModulePage is 400x210. Post-increment assigns the old
        /// value, so several pages share a PageIndex. In full mode the indexes run: license, proxy
        /// and activate get 0; modules tree gets 1; Ethernet module and its type page get 2; Modbus
        /// meter and its type page get 3; configure gets 4; tariff gets 5; usage and personal info
        /// get 6; finish gets 7. In child mode the indexes are: modules tree 0, Ethernet pages 1,
        /// meter pages 2, configure 3, finish 4.
        /// </summary>
        private void CreatePages()
        {
            int pageIndex = 0;
            if (!this._childForm)
            {
                this.pgEnterLicense = new EnterLicensePage();
                this.pgEnterLicense.BackColor = Color.FromArgb(0xd4, 0xd4, 0xd4);
                this.pgEnterLicense.IndicatorText = "{License}";
                this.pgEnterLicense.Location = new Point(0xed, 0x80);
                this.pgEnterLicense.Margin = new Padding(0);
                this.pgEnterLicense.Name = "EnterLicence";
                this.pgEnterLicense.Padding = new Padding(10, 0, 10, 0);
                this.pgEnterLicense.Size = new Size(500, 270);
                this.pgEnterLicense.PageIndex = pageIndex;
                base.AddPage(this.pgEnterLicense);
                this.pgProxySettingsPage = new ProxySettingsPage();
                this.pgProxySettingsPage.BackColor = Color.FromArgb(0xd4, 0xd4, 0xd4);
                this.pgProxySettingsPage.IndicatorText = "{Proxy settings}";
                this.pgProxySettingsPage.Location = new Point(0xed, 0x80);
                this.pgProxySettingsPage.Margin = new Padding(0);
                this.pgProxySettingsPage.Name = "ProxySettingsPage";
                this.pgProxySettingsPage.Padding = new Padding(10, 0, 10, 0);
                this.pgProxySettingsPage.Size = new Size(500, 270);
                this.pgProxySettingsPage.PageIndex = pageIndex;
                // Proxy settings and manual activation are added hidden. Only the license page
                // among the first three is visible.
                this.pgProxySettingsPage.Hidden = true;
                base.AddPage(this.pgProxySettingsPage);
                this.pgManuallyActivate = new ManuallyActivate();
                this.pgManuallyActivate.BackColor = Color.FromArgb(0xd4, 0xd4, 0xd4);
                this.pgManuallyActivate.IndicatorText = "{Activate}";
                this.pgManuallyActivate.Location = new Point(0xed, 0x80);
                this.pgManuallyActivate.Margin = new Padding(0);
                this.pgManuallyActivate.Name = "ManuallyActivate";
                this.pgManuallyActivate.Padding = new Padding(10, 0, 10, 0);
                this.pgManuallyActivate.Size = new Size(500, 270);
                this.pgManuallyActivate.PageIndex = pageIndex++;
                this.pgManuallyActivate.Hidden = true;
                base.AddPage(this.pgManuallyActivate);
            }
            this.pgModulesTreePage = new ModulesTreePage();
            this.pgModulesTreePage.BackColor = Color.FromArgb(0xd4, 0xd4, 0xd4);
            this.pgModulesTreePage.IndicatorText = "{Modbus settings}";
            this.pgModulesTreePage.Location = new Point(0xed, 0x80);
            this.pgModulesTreePage.Margin = new Padding(0);
            this.pgModulesTreePage.Name = "ModulesTreePage";
            this.pgModulesTreePage.Padding = new Padding(10, 0, 10, 0);
            this.pgModulesTreePage.Size = new Size(500, 270);
            this.pgModulesTreePage.PageIndex = pageIndex++;
            // This string must match the Name given to pgConfigureModulePage further down.
            // Renaming either one breaks the jump from the tree to the configure page.
            this.pgModulesTreePage.NextPageName = "ConfigureModulePage";
            base.AddPage(this.pgModulesTreePage);
            this.pgEthernetModulePage = new EthernetModulePage();
            this.pgEthernetModulePage.BackColor = Color.FromArgb(0xd4, 0xd4, 0xd4);
            this.pgEthernetModulePage.IndicatorText = "{Ethernet module}";
            this.pgEthernetModulePage.Location = new Point(0xed, 0x80);
            this.pgEthernetModulePage.Margin = new Padding(0);
            this.pgEthernetModulePage.Name = "EthernetModulePage";
            this.pgEthernetModulePage.Padding = new Padding(10, 0, 10, 0);
            this.pgEthernetModulePage.Size = new Size(500, 270);
            this.pgEthernetModulePage.PageIndex = pageIndex;
            base.AddPage(this.pgEthernetModulePage);
            this.pgEthernetModuleTypePage = new EthernetModuleTypePage();
            this.pgEthernetModuleTypePage.BackColor = Color.FromArgb(0xd4, 0xd4, 0xd4);
            this.pgEthernetModuleTypePage.IndicatorText = "{Ethernet module types}";
            this.pgEthernetModuleTypePage.Location = new Point(0xed, 0x80);
            this.pgEthernetModuleTypePage.Margin = new Padding(0);
            this.pgEthernetModuleTypePage.Name = "EthernetModuleTypePage";
            this.pgEthernetModuleTypePage.Padding = new Padding(10, 0, 10, 0);
            this.pgEthernetModuleTypePage.Size = new Size(500, 270);
            this.pgEthernetModuleTypePage.PageIndex = pageIndex++;
            // The type pages for Ethernet modules and Modbus meters are added hidden, right after
            // the page for the item they belong to.
            this.pgEthernetModuleTypePage.Hidden = true;
            base.AddPage(this.pgEthernetModuleTypePage);
            this.pgModbusMeterPage = new ModbusMeterPage();
            this.pgModbusMeterPage.BackColor = Color.FromArgb(0xd4, 0xd4, 0xd4);
            this.pgModbusMeterPage.IndicatorText = "{Modbus meter}";
            this.pgModbusMeterPage.Location = new Point(0xed, 0x80);
            this.pgModbusMeterPage.Margin = new Padding(0);
            this.pgModbusMeterPage.Name = "ModbusMeterPage";
            this.pgModbusMeterPage.Padding = new Padding(10, 0, 10, 0);
            this.pgModbusMeterPage.Size = new Size(500, 270);
            this.pgModbusMeterPage.PageIndex = pageIndex;
            base.AddPage(this.pgModbusMeterPage);
            this.pgModbusMeterTypePage = new ModbusMeterTypePage();
            this.pgModbusMeterTypePage.BackColor = Color.FromArgb(0xd4, 0xd4, 0xd4);
            this.pgModbusMeterTypePage.IndicatorText = "{Modbus module types}";
            this.pgModbusMeterTypePage.Location = new Point(0xed, 0x80);
            this.pgModbusMeterTypePage.Margin = new Padding(0);
            this.pgModbusMeterTypePage.Name = "ModbusMeterTypePage";
            this.pgModbusMeterTypePage.Padding = new Padding(10, 0, 10, 0);
            this.pgModbusMeterTypePage.Size = new Size(500, 270);
            this.pgModbusMeterTypePage.PageIndex = pageIndex++;
            this.pgModbusMeterTypePage.Hidden = true;
            base.AddPage(this.pgModbusMeterTypePage);
            this.pgConfigureModulePage = new ConfigureModulePage();
            this.pgConfigureModulePage.BackColor = Color.FromArgb(0xd4, 0xd4, 0xd4);
            this.pgConfigureModulePage.IndicatorText = "{Assign meters}";
            this.pgConfigureModulePage.Location = new Point(0xed, 0x80);
            this.pgConfigureModulePage.Margin = new Padding(0);
            this.pgConfigureModulePage.Name = "ConfigureModulePage";
            this.pgConfigureModulePage.Padding = new Padding(10, 0, 10, 0);
            // This is the only page with a size other than 500x270.
            this.pgConfigureModulePage.Size = new Size(400, 210);
            this.pgConfigureModulePage.PageIndex = pageIndex++;
            base.AddPage(this.pgConfigureModulePage);
            // Tariff, usage and personal info exist only when the wizard is not opened as a child
            // form.
            if (!this._childForm)
            {
                this.pgTariffSetupPage = new TariffSetupPage();
                this.pgTariffSetupPage.BackColor = Color.FromArgb(0xd4, 0xd4, 0xd4);
                this.pgTariffSetupPage.IndicatorText = "{Power tariff}";
                this.pgTariffSetupPage.Location = new Point(0xed, 0x80);
                this.pgTariffSetupPage.Margin = new Padding(0);
                this.pgTariffSetupPage.Name = "TariffSetupPage";
                this.pgTariffSetupPage.Padding = new Padding(10, 0, 10, 0);
                this.pgTariffSetupPage.Size = new Size(500, 270);
                this.pgTariffSetupPage.PageIndex = pageIndex++;
                base.AddPage(this.pgTariffSetupPage);
                this.pgUsageDataPage = new UsageDataPage();
                this.pgUsageDataPage.BackColor = Color.FromArgb(0xd4, 0xd4, 0xd4);
                this.pgUsageDataPage.IndicatorText = "{Usage data}";
                this.pgUsageDataPage.Location = new Point(0xed, 0x80);
                this.pgUsageDataPage.Margin = new Padding(0);
                this.pgUsageDataPage.Name = "UsageDataPage";
                this.pgUsageDataPage.Padding = new Padding(10, 0, 10, 0);
                this.pgUsageDataPage.Size = new Size(500, 270);
                this.pgUsageDataPage.PageIndex = pageIndex;
                base.AddPage(this.pgUsageDataPage);
                this.pgPersonalInfoPage = new PersonalInfoPage();
                this.pgPersonalInfoPage.BackColor = Color.FromArgb(0xd4, 0xd4, 0xd4);
                this.pgPersonalInfoPage.IndicatorText = "{Personal info}";
                this.pgPersonalInfoPage.Location = new Point(0xed, 0x80);
                this.pgPersonalInfoPage.Margin = new Padding(0);
                this.pgPersonalInfoPage.Name = "PersonalInfoPage";
                this.pgPersonalInfoPage.Padding = new Padding(10, 0, 10, 0);
                this.pgPersonalInfoPage.Size = new Size(500, 270);
                this.pgPersonalInfoPage.PageIndex = pageIndex;
                this.pgPersonalInfoPage.Hidden = true;
                base.AddPage(this.pgPersonalInfoPage);
                // This increment happens separately because usage and personal info share index 6.
                // It gives the finish page the next index.
                pageIndex++;
            }
            this.pgFinishPage = new FinishPage();
            this.pgFinishPage.BackColor = Color.FromArgb(0xd4, 0xd4, 0xd4);
            this.pgFinishPage.IndicatorText = "{Finish}";
            this.pgFinishPage.Location = new Point(0xed, 0x80);
            this.pgFinishPage.Margin = new Padding(0);
            this.pgFinishPage.Name = "FinishPage";
            this.pgFinishPage.Padding = new Padding(10, 0, 10, 0);
            this.pgFinishPage.Size = new Size(500, 270);
            this.pgFinishPage.PageIndex = pageIndex++;
            base.AddPage(this.pgFinishPage);
        }

        /// <summary>
        /// On the first call, the wizard jumps to its start page only if the form is visible. The
        /// branch on _childForm is needed because pgEnterLicense is never created in child mode.
        /// </summary>
        public override void Init(bool firsttime)
        {
            base.Init(firsttime);
            if (firsttime)
            {
                this.lbVersion.Text = PWSettings.ApplicationVersion;
                if (base.Visible)
                {
                    if (this._childForm)
                    {
                        base.GotoPage(this.pgModulesTreePage);
                    }
                    else
                    {
                        base.GotoPage(this.pgEnterLicense);
                    }
                }
            }
        }

        /// <summary>
        /// After a successful save, Saved is true and the prompt says configuration is not
        /// finished. Otherwise it warns that all changes will be lost. The form closes only if the
        /// user answers Yes.
        /// </summary>
        private void MainForm_CancelPressed(object sender, EventArgs e)
        {
            if (PWMessageBox.Show(this, this._data.Saved ? "{Configuration is not finished.}" : "{All changes will be lost. Quit?}", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == DialogResult.Yes)
            {
                base.Close();
            }
        }

        /// <summary>
        /// Closes the form without a prompt or any further check.
        /// </summary>
        private void MainForm_FinishPressed(object sender, EventArgs e)
        {
            base.Close();
        }

        /// <summary>
        /// If any step inside the try throws, the error text is shown and the remaining steps are
        /// skipped, including CreatePages, which can leave the wizard with no pages. The form is
        /// still brought to the front afterwards unless MinimizeWindow is set.
        /// </summary>
        private void MainForm_Load(object sender, EventArgs e)
        {
            SplashForm.Kill();
            try
            {
                PWCore.Init(false, true);
                PWClassObject.DisableLazyWrite = true;
                // The folder is joined by plain concatenation, so ModBusConfigFolder must end with
                // a path separator.
                this._data.ModuleSettingsFileName = PWSettings.ModBusConfigFolder + "EthernetConfig.xml";
                this._data.MeterSettingsFileName = PWSettings.ModBusConfigFolder + "ModbusConfig.xml";
                // A missing file is created with an empty root element so that XmlDocument.Load
                // below does not fail on first use.
                if (!System.IO.File.Exists(this._data.ModuleSettingsFileName))
                {
                    System.IO.File.WriteAllText(this._data.ModuleSettingsFileName, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<ethernetconfig>\n</ethernetconfig>");
                }
                this._data.ModuleSettingsXmlDoc = new XmlDocument();
                this._data.ModuleSettingsXmlDoc.Load(this._data.ModuleSettingsFileName);
                // The Ethernet document must be loaded before this merge, because the merge writes
                // into _data.ModuleSettingsXmlDoc.
                this.AddEthernetTypeSettings(PWSettings.ApplicationPath + "modbus\\EthernetConfig.xml");
                if (!System.IO.File.Exists(this._data.MeterSettingsFileName))
                {
                    System.IO.File.WriteAllText(this._data.MeterSettingsFileName, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<modbusconfig>\n</modbusconfig>");
                }
                this._data.MeterSettingsXmlDoc = new XmlDocument();
                this._data.MeterSettingsXmlDoc.Load(this._data.MeterSettingsFileName);
                // The same order holds for meter types: create the file if needed, load it, then
                // merge the bundled definitions into it.
                this.AddMeterTypeSettings(PWSettings.ApplicationPath + "modbus\\ModbusConfig.xml");
                // This writes the merged type definitions to disk before the meters document and
                // pages are built. Its false result on failure is ignored here.
                this.SaveSettings();
                // The meters document is built from the stored objects after PWCore.Init, and the
                // pages created next work on it.
                this._data.MetersXmlDoc = this.BuildMetersXml();
                this._data.TypeFilter = Definitions.ModBusMeter;
                this.CreatePages();
            }
            catch (Exception exception)
            {
                // The message is formatted with the exception message as its only argument.
                string message = "{Error:\n{0}}";
                object[] args = new object[] { exception.Message };
                PWMessageBox.Show(null, this._F(message, args), MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            if (!PWSettings.MinimizeWindow)
            {
                base.BringToFront();
                this.Activate();
            }
        }

        /// <summary>
        /// Merges the bundled meter type definitions from path into _data.MeterSettingsXmlDoc as
        /// read-only entries. Any exception, such as a missing or malformed file, is swallowed, so
        /// entries merged before the failure stay and the rest are skipped.
        /// </summary>
        private void AddMeterTypeSettings(string path)
        {
            try
            {
                XmlDocument document = new XmlDocument();
                document.Load(path);
                foreach (ModBusSettings list in WizardUtils.GetModBusSettings(document))
                {
                    if (list != null)
                    {
                        ModBusSettings modBusSettingByName = WizardUtils.GetModBusSettingByName(this._data.MeterSettingsXmlDoc, list.Name);
                        // A local entry with the same name but a different Guid is removed first.
                        // Example: a local "X" with Guid A and a bundled "X" with Guid B leave
                        // only B. When the Guids match, nothing is removed and the bundled entry
                        // is written with SetModBusSettingElement.
                        if ((modBusSettingByName != null) && (modBusSettingByName.Guid != list.Guid))
                        {
                            WizardUtils.RemoveModBusSettingElement(modBusSettingByName, this._data.MeterSettingsXmlDoc);
                        }
                        // Bundled entries are always written with ReadOnly set, whatever the
                        // source file says.
                        list.ReadOnly = true;
                        WizardUtils.SetModBusSettingElement(list, this._data.MeterSettingsXmlDoc);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Works the same way as AddMeterTypeSettings, but for Ethernet module types in
        /// _data.ModuleSettingsXmlDoc: same-name entries with a different Guid are removed, each
        /// entry is marked read-only, and errors are swallowed.
        /// </summary>
        private void AddEthernetTypeSettings(string path)
        {
            try
            {
                XmlDocument document = new XmlDocument();
                document.Load(path);
                foreach (EthernetSettings settings in WizardUtils.GetEthernetSettings(document))
                {
                    if (settings != null)
                    {
                        EthernetSettings ethernetSettingByName = WizardUtils.GetEthernetSettingByName(this._data.ModuleSettingsXmlDoc, settings.Name);
                        if ((ethernetSettingByName != null) && (ethernetSettingByName.Guid != settings.Guid))
                        {
                            WizardUtils.RemoveEthernetSettingElement(ethernetSettingByName, this._data.ModuleSettingsXmlDoc);
                        }
                        settings.ReadOnly = true;
                        WizardUtils.SetEthernetSettingElement(settings, this._data.ModuleSettingsXmlDoc);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// The Modbus threads are stopped before the meters and gateways are rewritten. The result
        /// is whatever SaveMeters returns.
        /// </summary>
        public override bool Save()
        {
            PWCore.StopModBusThreads();
            return this.SaveMeters();
        }

        /// <summary>
        /// Reconciles storage with _data.MetersXmlDoc. It takes a snapshot of every stored Modbus
        /// meter and every "modbus" gateway and crosses off each one the document yields, then
        /// deletes what is left. Example: stored meters M1, M2 and M3, with the document listing M1
        /// and M3, results in M2 being deleted. The method returns true on every path that does not
        /// throw.
        /// </summary>
        public bool SaveMeters()
        {
            // The type-definition files are written first. A failure there is not reported through
            // this method's return value.
            this.SaveSettings();
            List<PWModule> list = PWModule.ListByType(Definitions.ModBusMeter);
            foreach (ModBusDevice device in WizardUtils.GetModBusDevices(this._data.MetersXmlDoc))
            {
                PWCustomMeter meter = PWCore.AddMeter("MeterWizard", device);
                // The module returned for a listed device is taken off the snapshot, so it
                // survives the deletion pass below.
                list.Remove(meter.Module);
            }
            foreach (PWModule module in list)
            {
                ModbusMeter.Get(module).Delete();
            }
            List<PWGateway> list2 = PWGateway.ListByType("modbus");
            foreach (EthernetDevice device2 in WizardUtils.GetWizardEthernetDevices(this._data.MetersXmlDoc))
            {
                // This name matches the pseudo entry written by BuildMetersXml. It is not created
                // as a gateway, and it is not removed from list2.
                if (device2.Name == "_unassigned_meters")
                {
                    foreach (ModBusDevice device4 in device2.ModBusDevices)
                    {
                        PWCustomMeter meter3 = PWCore.AddMeter("MeterWizard", device4);
                        // A meter listed as unassigned but still attached to a gateway is detached
                        // from that gateway.
                        if (meter3.Module.Gateway != null)
                        {
                            meter3.Module.Gateway.RemoveModule(meter3.Module);
                        }
                    }
                }
                else
                {
                    ModbusGateway gateway = PWCore.AddGateway("MeterWizard", device2);
                    // A gateway still present in the document is taken off the snapshot, so it is
                    // not deleted below.
                    list2.Remove(gateway.Gateway);
                    foreach (ModBusDevice device3 in device2.ModBusDevices)
                    {
                        PWCustomMeter meter2 = PWCore.AddMeter("MeterWizard", device3);
                        gateway.Gateway.AddModule(meter2.Module);
                        // Store runs after each AddModule, so a gateway without meters in the
                        // document is not stored in this loop.
                        gateway.Gateway.Store();
                    }
                }
            }
            foreach (PWGateway gateway2 in list2)
            {
                ModbusGateway.Get(gateway2).Delete();
            }
            // Setting Saved changes the message the cancel prompt shows.
            this._data.Saved = true;
            return true;
        }

        /// <summary>
        /// Writes both type-definition documents to their files. Any exception returns false. If
        /// the first write succeeds and the second fails, the Ethernet file has already been
        /// written.
        /// </summary>
        public bool SaveSettings()
        {
            try
            {
                this._data.ModuleSettingsXmlDoc.Save(this._data.ModuleSettingsFileName);
                this._data.MeterSettingsXmlDoc.Save(this._data.MeterSettingsFileName);
                return true;
            }
            catch
            {
                return false;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets the window size and title and attaches the Cancel, Finish and Load handlers that
        /// drive the form.
        /// </summary>
        private void InitializeComponent()
        {
            base.SuspendLayout();
            base.ClientSize = new Size(742, 548);
            base.Name = "MainForm";
            this.Text = "{Configuration Wizard}";
            base.CancelPressed += new EventHandler(this.MainForm_CancelPressed);
            base.FinishPressed += new EventHandler(this.MainForm_FinishPressed);
            base.Load += new EventHandler(this.MainForm_Load);
            base.ResumeLayout(false);
        }
    }
}
