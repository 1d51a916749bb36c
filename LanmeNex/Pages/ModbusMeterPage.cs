/*
 * Edits one Modbus meter in the wizard: its name, model, bus address, remarks and the Ethernet
 * module it belongs to. On show it fills the model and module lists from the wizard's XML
 * documents, then copies CurrentMeter into the fields. Save validates the fields, moves the meter
 * from its old parent module to the chosen one (or to ModulelessMeters), writes both back to
 * MetersXmlDoc and returns to the previous page. Test opens a temporary TCP connection to the
 * chosen module and requests the model's energy and power registers. The response handler stores
 * formatted text, and the timer copies that text into the result boxes and disconnects.
 */
using Valnelix.ExternalDevices;
using Valnelix.ExternalDevices.Generic.Ethernet;
using Valnelix.ExternalDevices.Helpers;
using Valnelix.ExternalDevices.Protocols.ModBus;
using Valnelix.ExternalDevices.Systems.Modbus;
using Valnelix.UI;
using Valnelix.UI.Controls;
using Valnelix.UI.Wizard.Controls;
using Valnelix.Util;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Valnelix.UI.Wizard.Forms;

namespace LanmeNex.Pages
{
    public class ModbusMeterPage : MeterWizardPage
    {
        /// <summary>
        /// Connection used only by Test; each test replaces it and the timer tick disconnects it.
        /// </summary>
        Valnelix.ExternalDevices.Systems.Modbus.ModbusDevice _device;
        IContainer components;
        PWRtfBox pwRtfBox1;
        PWImageControl btSave;
        TextBox tbRemarks;
        Label externalDeviceRemarksLabel;
        Label externalDeviceBrandLabel;
        Label externalDeviceLabel;
        ComboBox cbModel;
        PWImageControl btTest;
        PWImageControl btEditTypes;
        TextBox tbName;
        Label label1;
        PWTextBox tbAddress;
        Label deviceBusAddressLabel;
        ComboBox cbEthernetModule;
        Label tcpModuleLabel;
        TextBox tbEnergyValue;
        Label label2;
        TextBox tbPowerValue;
        Timer tmTestTimer;
        private PWPanel pnResult;
        /// <summary>
        /// Both readings show "?" until a matching response arrives and are reset at the start of
        /// every test.
        /// </summary>
        string _testPower = "?";
        string _testEnergy = "?";

        public ModbusMeterPage()
        {
            InitializeComponent();
        }

        #region Event handlers
		/// <summary>
		/// Handle DataBinding, to set all of the editing fields to their proper values.
		/// </summary>
		private void ModbusMeterPage_OnShow(object sender, PageHandledEventArgs e)
		{
			// OnShow also fires when the page is hidden, and hiding stops the test timer.
			if (Visible)
			{
				Wizard.EnabledNavigationButtons = (WizardForm.NavigationButtons.Next | WizardForm.NavigationButtons.Back);
				// The lists must be filled first, because UpdateFields selects entries in them.
				BuildList();
				UpdateFields(CurrentMeter);
			}
			else
				tmTestTimer.Stop();

		}
		/// <summary>
		/// Save the changes to the Modbus device edit page.
		/// </summary>
		void btSave_Click(object sender, EventArgs e)
		{
			if (SaveFields(CurrentMeter))
				Wizard.GoBack();
		}
        #endregion

        #region Methods
		/// <summary>
		/// Update fields on the tab, based on the given device object.
		/// </summary>
		internal void UpdateFields(Valnelix.ExternalDevices.Helpers.ModBusDevice setting)
        {
            // With no meter given, a blank one is created and becomes CurrentMeter, so later
            // handlers always have an object to write to.
            if (setting == null)
            {
				setting = new Valnelix.ExternalDevices.Helpers.ModBusDevice("");

                if (cbEthernetModule.Enabled)
                    cbEthernetModule.SelectedIndex = 0;
            }
            CurrentMeter = setting;

            tbName.Text = setting.Name;
            
            //Correct spelling for model name
            ModBusSettings tmp = string.IsNullOrEmpty(setting.ModelGuid) ? null : WizardUtils.GetModBusSettingByGUId(MeterSettingsXmlDoc, setting.ModelGuid);
            // When the stored GUID resolves to a model, that model's name replaces the stored
            // name.
            if (tmp != null)
                setting.Model = tmp.Name;


            // And update the model / type
            string shortname = setting.Model.Replace(" ", "").Replace("-", "").ToLower();
            // The first list item whose GUID matches, or whose name matches once spaces and
            // hyphens are removed, is selected; if none match, the selection is left as it was.
            foreach (object item in cbModel.Items)
            {
                tmp = item as ModBusSettings;
                if (tmp == null)
                    continue;

                string tmpname = tmp.Name.Replace(" ", "").Replace("-", "");
                if (tmp.Guid == setting.ModelGuid || tmpname == shortname)
                {
                    cbModel.SelectedItem = item;
                    break;
                }
            }
			// Shown as two lowercase hex digits with "0x", e.g. 31 becomes "0x1f", which
			// GetBusAddress reads back.
			tbAddress.Text = string.Format("0x{0}", setting.ModBusAddress.ToString("x2"));

            tbRemarks.Text = setting.Remarks;
            cbEthernetModule.SelectedItem = setting.Parent;
            // A parent that is not in the list, such as ModulelessMeters (which BuildList leaves
            // out), falls back to the "none" entry.
            if (cbEthernetModule.SelectedItem == null)
                cbEthernetModule.SelectedIndex = 0;

            cbModel.Focus();
        }
		/// <summary>
		/// Save the data from the fields in the tab, into the given modbus device object.
		/// </summary>
		internal bool SaveFields( ModBusDevice setting )
        {
			if (setting == null)
				return false;

			try
			{

                // Every character other than letters, digits, underscore, comma, dot and hyphen is
                // dropped, e.g. "Meter 1!" becomes "Meter1".
                setting.Name = Regex.Replace(tbName.Text, @"[^a-zA-Z0-9_\,\.\-]", "");

				if ( string.IsNullOrEmpty(setting.Name) )
				{
					 PWMessageBox.Show(this, _F("{'{0}' is invalid or empty.}", _T("{Name}")),
						MessageBoxButtons.OK, MessageBoxIcon.Error);
					return false;
				}

					if (!(cbModel.SelectedItem is ModBusSettings))
					{
						PWMessageBox.Show(this, _F("{'{0}' is invalid or empty.}", _T("{Model / Type}")),
							MessageBoxButtons.OK, MessageBoxIcon.Error);
						return false;
					}
					setting.Model = (cbModel.SelectedItem as ModBusSettings).Name;
					setting.ModelGuid = (cbModel.SelectedItem as ModBusSettings).Guid;
					try
					{
						setting.ModBusAddress = GetBusAddress();
					}
					catch
					{
						PWMessageBox.Show(this, _F("{'{0}' is invalid or empty.}", _T("{Adres}")),
							MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
					setting.Remarks = tbRemarks.Text;

					// Updating TCP module.
					EthernetDevice tcpModule = (cbEthernetModule.SelectedIndex > 0) ? (EthernetDevice)cbEthernetModule.SelectedItem : ModulelessMeters;

					// The old parent loses the meter and is written back first, so moving a meter
					// does not leave it listed under both modules.
					if (setting.Parent != null)
					{
						// Remove the ModbusDevice from the TcpModule.
						setting.Parent.ModBusDevices.Remove(setting);

						// Save the TcpModule.
						WizardUtils.SetEthernetDeviceElement(setting.Parent, MetersXmlDoc);
					}
					// Removing before adding keeps the meter in the list only once when the parent
					// did not change.
					setting.Parent = tcpModule;
					// Update the TcpModule with the ModbusDevice.
					tcpModule.ModBusDevices.Remove(setting);
					tcpModule.ModBusDevices.Add(setting);

					// Save the TcpModule.
					WizardUtils.SetEthernetDeviceElement(tcpModule, MetersXmlDoc);
			}
			catch
			{
				// Any exception while saving, including the XML writes, fails the save without a
				// message.
				return false;
			}
			return true;
		}
        #endregion

        /// <summary>
        /// Index 0 of the module list is a placeholder that SaveFields and the selection handler
        /// treat as "no module"; ModulelessMeters is left out because that placeholder stands for
        /// it.
        /// </summary>
        void BuildList()
        {
            cbModel.Items.Clear();
            cbModel.DisplayMember = "Name";
            cbModel.ValueMember = "Guid";

			foreach (ModBusSettings setting in WizardUtils.GetModBusSettings(MeterSettingsXmlDoc))
				if (setting != null)
					cbModel.Items.Add(setting);

            cbEthernetModule.Items.Clear();
            cbEthernetModule.DisplayMember = "Name";
            cbEthernetModule.Items.Add(new EthernetDevice(_T("{- none -}")));

            foreach (EthernetDevice module in WizardUtils.GetWizardEthernetDevices(MetersXmlDoc))
                if (module != null && module != ModulelessMeters)
                    cbEthernetModule.Items.Add(module);

            // Selecting the placeholder raises SelectedIndexChanged, which disables Test.
            cbEthernetModule.SelectedIndex = 0;
        }

        private void btEditTypes_Click(object sender, EventArgs e)
        {
            // The model type page receives the selected model, or null when none is selected.
            CurrentMeterSetting = cbModel.SelectedItem as ModBusSettings;
            Wizard.GotoPage("ModbusMeterTypePage");
        }

        private void cbEthernetModule_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A test needs a real module, and a new module choice hides the result of the previous
            // test.
            btTest.Enabled = (cbEthernetModule.SelectedIndex > 0);
            pnResult.Visible = false;
        }

        private void cbModel_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Writes the lowercased display text of the model into CurrentMeter straight away,
            // before any save.
            CurrentMeter.Model = cbModel.SelectedItem != null ? cbModel.SelectedItem.ToString().ToLower() : "";
        }

        private void tbAddress_Leave(object sender, EventArgs e)
        {
            // Proposes a name only when the name box is empty, as model name and hex address, e.g.
            // model "X" at address 31 gives "X_1f"; an unreadable address proposes nothing.
            if (tbName.Text.Length == 0 && cbModel.SelectedItem != null)
            {
                ModBusSettings settings = cbModel.SelectedItem as ModBusSettings;
                if (settings != null)
                {
                    try
                    {
                        tbName.Text = string.Format("{0}_{1:x2}", settings.Name, GetBusAddress());
                    }
                    catch
                    {
                    }
                }
            }
        }

        private void btTest_Click(object sender, EventArgs e)
        {
            Test(CurrentMeter);
        }

        /// <summary>
        /// Accepts "0x"-prefixed hex (e.g. "0x1f" gives 31) or plain decimal. byte.Parse throws on
        /// empty, malformed or values above 255; SaveFields and Test turn that into an error message,
        /// while tbAddress_Leave then proposes no name.
        /// </summary>
        private byte GetBusAddress()
        {
			if (tbAddress.Text.StartsWith("0x"))
				return byte.Parse(tbAddress.Text.Substring(2), NumberStyles.AllowHexSpecifier);

			return byte.Parse(tbAddress.Text);
        }

		private void Test(ModBusDevice setting)
		{
			if (cbModel.SelectedItem == null)
				return;

			ModBusSettings settings = cbModel.SelectedItem as ModBusSettings;
			byte busAddress;

			try
			{
				busAddress = GetBusAddress();
                // The previous test connection is unsubscribed and closed before it is replaced,
                // so old responses do not reach this page.
                if (_device != null && _device.IsConnected)
                {
                    _device.ResponseParsed -= new Valnelix.ExternalDevices.ExternalDeviceResponseParsedEventHandler(this.device_ResponseParsed);
                    _device.Disconnect();
                }
                EthernetDevice module = cbEthernetModule.SelectedItem as EthernetDevice;

				if ( module == null)
					return;

				_testPower = "?";
				_testEnergy = "?";

				// An unreachable host stops the test before any connection is attempted.
				if (!Tcp.Ping(module.Host))
				{
					tbPowerValue.Text = "ERROR";
                    tbEnergyValue.Text = "ERROR";
					PWMessageBox.Show(Wizard, _F("{Host '{0}' did not respond.}", module.Host), MessageBoxButtons.OK, MessageBoxIcon.Error);
					return;
				}
                _device = new ModbusDevice("%TMP%", module.Host, module.Port);

				_device.ResponseParsed += device_ResponseParsed;
				
			}
			catch (Exception ex)
			{
				PWMessageBox.Show(Wizard, _F("{Error:\n{0}}", ex.Message), MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			// Shown before connecting, because the timer tick copies results only while this panel
			// is visible.
			pnResult.Visible = true;

			try
			{
				// A connect error is reported, but the timer still starts and both requests are
				// still sent.
				_device.ConnectTcp();
			}
			catch (Exception ex)
			{
				tbPowerValue.Text = "ERROR";
                tbEnergyValue.Text = "ERROR";
				PWMessageBox.Show(Wizard, _F("Error:\n{0}", ex), MessageBoxButtons.OK, MessageBoxIcon.Error);
			}

			tmTestTimer.Start();

            // Energy is requested before power; the values arrive later through
            // device_ResponseParsed.
            _device.RequestReadHoldingRegisters(settings, busAddress, settings.EnergyUsageRegister, settings.EnergyUsageLength);
            _device.RequestReadHoldingRegisters(settings, busAddress, settings.PowerUsageRegister, settings.PowerUsageLength);
		}

		void device_ResponseParsed(object sender, ExternalDeviceResponseParsedEventArgs e)
		{
		    switch (e.Response.DataType)
		    {
                case Valnelix.ExternalDevices.DataType.Power:
                    // The power value is scaled by 1000 and shown without decimals, e.g. 0.75
                    // becomes "750 W".
                    _testPower = string.Format("{0:#} W", (double)e.Response.Value * 1000);
		            break;
                case Valnelix.ExternalDevices.DataType.Energy:
		            // Energy is shown with up to three decimals, followed by the DataType name as
		            // its unit text.
		            _testEnergy = string.Format("{0:#.###} {1}", e.Response.Value, e.Response.DataType);
		            break;
		    }
		}

		private void tmTestTimer_Tick(object sender, EventArgs e)
		{
			// Ticks after the results panel has been hidden change nothing.
			if (!pnResult.Visible)
				return;

			tbPowerValue.Text = _testPower;
			tbEnergyValue.Text = _testEnergy;

			try
			{
				// Every tick disconnects the test device, and errors such as an already closed
				// connection are ignored.
				_device.Disconnect();
			}
			catch
			{
			}
		}

        /// <summary>
        /// The test timer belongs to components, so it is disposed here too.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout; the entries placed in cbEthernetModule here are cleared and replaced
        /// by BuildList, and pnResult starts hidden until a test runs.
        /// </summary>
        private void InitializeComponent()
        {
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ModbusMeterPage));
			this.pwRtfBox1 = new Valnelix.UI.Controls.PWRtfBox();
			this.pnResult = new Valnelix.UI.Controls.PWPanel();
			this.tbEnergyValue = new System.Windows.Forms.TextBox();
			this.tbPowerValue = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.cbEthernetModule = new System.Windows.Forms.ComboBox();
			this.tcpModuleLabel = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.tbAddress = new Valnelix.UI.Controls.PWTextBox();
			this.deviceBusAddressLabel = new System.Windows.Forms.Label();
			this.btEditTypes = new Valnelix.UI.Controls.PWImageControl();
			this.btTest = new Valnelix.UI.Controls.PWImageControl();
			this.cbModel = new System.Windows.Forms.ComboBox();
			this.btSave = new Valnelix.UI.Controls.PWImageControl();
			this.tbRemarks = new System.Windows.Forms.TextBox();
			this.externalDeviceRemarksLabel = new System.Windows.Forms.Label();
			this.externalDeviceBrandLabel = new System.Windows.Forms.Label();
			this.externalDeviceLabel = new System.Windows.Forms.Label();
			this.tbName = new System.Windows.Forms.TextBox();
			this.tmTestTimer = new System.Windows.Forms.Timer(this.components);
			this.pnResult.SuspendLayout();
			this.SuspendLayout();
			// 
			// pwRtfBox1
			// 
			this.pwRtfBox1.Dock = System.Windows.Forms.DockStyle.Top;
			this.pwRtfBox1.Location = new System.Drawing.Point(4, 0);
			this.pwRtfBox1.Name = "pwRtfBox1";
			this.pwRtfBox1.Rtf = "{\\rtf1\\ansi\\ansicpg1252\\deff0\\deflang1043{\\fonttbl{\\f0\\fnil\\fcharset0 Microsoft Sans " +
				"Serif;}}\r\n\\viewkind4\\uc1\\pard\\f0\\fs17\\{rtf:Modbus meter settings.\\}\\par\r\n}\r\n";
			this.pwRtfBox1.Size = new System.Drawing.Size(484, 58);
			this.pwRtfBox1.TabIndex = 2;
			// 
			// pnResult
			// 
			this.pnResult.BackColor = System.Drawing.Color.Transparent;
			this.pnResult.Controls.Add(this.tbEnergyValue);
			this.pnResult.Controls.Add(this.tbPowerValue);
			this.pnResult.Controls.Add(this.label2);
			this.pnResult.Location = new System.Drawing.Point(0, 213);
			this.pnResult.Margin = new System.Windows.Forms.Padding(0);
			this.pnResult.Name = "pnResult";
			this.pnResult.Size = new System.Drawing.Size(472, 21);
			this.pnResult.TabIndex = 144;
			this.pnResult.Visible = false;
			// 
			// tbEnergyValue
			// 
			this.tbEnergyValue.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.tbEnergyValue.Location = new System.Drawing.Point(276, 0);
			this.tbEnergyValue.Name = "tbEnergyValue";
			this.tbEnergyValue.ReadOnly = true;
			this.tbEnergyValue.Size = new System.Drawing.Size(90, 20);
			this.tbEnergyValue.TabIndex = 143;
			this.tbEnergyValue.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// tbPowerValue
			// 
			this.tbPowerValue.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.tbPowerValue.Location = new System.Drawing.Point(164, 0);
			this.tbPowerValue.Name = "tbPowerValue";
			this.tbPowerValue.ReadOnly = true;
			this.tbPowerValue.Size = new System.Drawing.Size(90, 20);
			this.tbPowerValue.TabIndex = 141;
			this.tbPowerValue.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(7, 2);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(108, 13);
			this.label2.TabIndex = 140;
			this.label2.Text = "{Usage, Total usage}";
			// 
			// cbEthernetModule
			// 
			this.cbEthernetModule.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbEthernetModule.FormattingEnabled = true;
			this.cbEthernetModule.Items.AddRange(new object[] {
            "(none)",
            "Calberix 046 88 (GATEWAY)"});
			this.cbEthernetModule.Location = new System.Drawing.Point(164, 186);
			this.cbEthernetModule.Name = "cbEthernetModule";
			this.cbEthernetModule.Size = new System.Drawing.Size(206, 21);
			this.cbEthernetModule.TabIndex = 5;
			this.cbEthernetModule.Tag = "Device TCP Module";
			this.cbEthernetModule.SelectedIndexChanged += new System.EventHandler(this.cbEthernetModule_SelectedIndexChanged);
			// 
			// tcpModuleLabel
			// 
			this.tcpModuleLabel.AutoSize = true;
			this.tcpModuleLabel.Location = new System.Drawing.Point(1, 189);
			this.tcpModuleLabel.Name = "tcpModuleLabel";
			this.tcpModuleLabel.Size = new System.Drawing.Size(92, 13);
			this.tcpModuleLabel.TabIndex = 139;
			this.tcpModuleLabel.Text = "{Ethernet module}";
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(199, 122);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(225, 13);
			this.label1.TabIndex = 137;
			this.label1.Text = "{Prepend with \'0x\' to enter hexadecimal value}";
			// 
			// tbAddress
			// 
			this.tbAddress.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.tbAddress.Location = new System.Drawing.Point(164, 119);
			this.tbAddress.Name = "tbAddress";
			this.tbAddress.Size = new System.Drawing.Size(33, 20);
			this.tbAddress.TabIndex = 3;
			this.tbAddress.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.tbAddress.Leave += new System.EventHandler(this.tbAddress_Leave);
			// 
			// deviceBusAddressLabel
			// 
			this.deviceBusAddressLabel.AutoSize = true;
			this.deviceBusAddressLabel.Location = new System.Drawing.Point(1, 121);
			this.deviceBusAddressLabel.Name = "deviceBusAddressLabel";
			this.deviceBusAddressLabel.Size = new System.Drawing.Size(53, 13);
			this.deviceBusAddressLabel.TabIndex = 135;
			this.deviceBusAddressLabel.Text = "{Address}";
			// 
			// btEditTypes
			// 
			this.btEditTypes.BackColor = System.Drawing.Color.Transparent;
			this.btEditTypes.Font = global::Valnelix.UI.Util.Font;
			this.btEditTypes.ForeColor = System.Drawing.Color.Black;
			this.btEditTypes.Image = global::LanmeNex.Properties.Resources.button_37;
			this.btEditTypes.ImageInflation = 0;
			this.btEditTypes.ImageOnControl = System.Windows.Forms.ImageLayout.None;
			this.btEditTypes.Location = new System.Drawing.Point(434, 91);
			this.btEditTypes.Name = "btEditTypes";
			this.btEditTypes.Size = new System.Drawing.Size(37, 21);
			this.btEditTypes.StatusLocation = new System.Drawing.Point(0, 0);
			this.btEditTypes.StatusSize = 0;
			this.btEditTypes.TabIndex = 2;
			this.btEditTypes.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
			this.btEditTypes.TextTop = 0;
			this.btEditTypes.Title = "{...}";
			this.btEditTypes.Click += new System.EventHandler(this.btEditTypes_Click);
			// 
			// btTest
			// 
			this.btTest.BackColor = System.Drawing.Color.Transparent;
			this.btTest.Font = global::Valnelix.UI.Util.Font;
			this.btTest.ForeColor = System.Drawing.Color.Black;
			this.btTest.Image = ((System.Drawing.Image)(resources.GetObject("btTest.Image")));
			this.btTest.ImageInflation = 0;
			this.btTest.ImageOnControl = System.Windows.Forms.ImageLayout.None;
			this.btTest.Location = new System.Drawing.Point(381, 186);
			this.btTest.Name = "btTest";
			this.btTest.Size = new System.Drawing.Size(90, 21);
			this.btTest.StatusLocation = new System.Drawing.Point(0, 0);
			this.btTest.StatusSize = 0;
			this.btTest.TabIndex = 6;
			this.btTest.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
			this.btTest.TextTop = 0;
			this.btTest.Title = "{Test}";
			this.btTest.Click += new System.EventHandler(this.btTest_Click);
			// 
			// cbModel
			// 
			this.cbModel.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbModel.FormattingEnabled = true;
			this.cbModel.Location = new System.Drawing.Point(164, 91);
			this.cbModel.Name = "cbModel";
			this.cbModel.Size = new System.Drawing.Size(247, 21);
			this.cbModel.TabIndex = 1;
			this.cbModel.SelectedIndexChanged += new System.EventHandler(this.cbModel_SelectedIndexChanged);
			// 
			// btSave
			// 
			this.btSave.BackColor = System.Drawing.Color.Transparent;
			this.btSave.Font = global::Valnelix.UI.Util.Font;
			this.btSave.ForeColor = System.Drawing.Color.Black;
			this.btSave.Image = ((System.Drawing.Image)(resources.GetObject("btSave.Image")));
			this.btSave.ImageInflation = 0;
			this.btSave.ImageOnControl = System.Windows.Forms.ImageLayout.None;
			this.btSave.Location = new System.Drawing.Point(381, 243);
			this.btSave.Name = "btSave";
			this.btSave.Size = new System.Drawing.Size(90, 21);
			this.btSave.StatusLocation = new System.Drawing.Point(0, 0);
			this.btSave.StatusSize = 0;
			this.btSave.TabIndex = 7;
			this.btSave.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
			this.btSave.TextTop = 0;
			this.btSave.Title = "{Save}";
			this.btSave.Click += new System.EventHandler(this.btSave_Click);
			// 
			// tbRemarks
			// 
			this.tbRemarks.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.tbRemarks.Location = new System.Drawing.Point(164, 145);
			this.tbRemarks.Multiline = true;
			this.tbRemarks.Name = "tbRemarks";
			this.tbRemarks.Size = new System.Drawing.Size(307, 35);
			this.tbRemarks.TabIndex = 4;
			// 
			// externalDeviceRemarksLabel
			// 
			this.externalDeviceRemarksLabel.AutoSize = true;
			this.externalDeviceRemarksLabel.Location = new System.Drawing.Point(1, 147);
			this.externalDeviceRemarksLabel.Name = "externalDeviceRemarksLabel";
			this.externalDeviceRemarksLabel.Size = new System.Drawing.Size(57, 13);
			this.externalDeviceRemarksLabel.TabIndex = 65;
			this.externalDeviceRemarksLabel.Text = "{Remarks}";
			// 
			// externalDeviceBrandLabel
			// 
			this.externalDeviceBrandLabel.AutoSize = true;
			this.externalDeviceBrandLabel.Location = new System.Drawing.Point(1, 94);
			this.externalDeviceBrandLabel.Name = "externalDeviceBrandLabel";
			this.externalDeviceBrandLabel.Size = new System.Drawing.Size(79, 13);
			this.externalDeviceBrandLabel.TabIndex = 61;
			this.externalDeviceBrandLabel.Text = "{Model / Type}";
			// 
			// externalDeviceLabel
			// 
			this.externalDeviceLabel.AutoSize = true;
			this.externalDeviceLabel.Location = new System.Drawing.Point(1, 65);
			this.externalDeviceLabel.Name = "externalDeviceLabel";
			this.externalDeviceLabel.Size = new System.Drawing.Size(43, 13);
			this.externalDeviceLabel.TabIndex = 79;
			this.externalDeviceLabel.Text = "{Name}";
			// 
			// tbName
			// 
			this.tbName.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.tbName.Location = new System.Drawing.Point(164, 63);
			this.tbName.Name = "tbName";
			this.tbName.Size = new System.Drawing.Size(307, 20);
			this.tbName.TabIndex = 0;
			// 
			// tmTestTimer
			// 
			this.tmTestTimer.Tick += new System.EventHandler(this.tmTestTimer_Tick);
			// 
			// ModbusMeterPage
			// 
			this.Controls.Add(this.pnResult);
			this.Controls.Add(this.tbName);
			this.Controls.Add(this.cbEthernetModule);
			this.Controls.Add(this.externalDeviceLabel);
			this.Controls.Add(this.tcpModuleLabel);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.pwRtfBox1);
			this.Controls.Add(this.tbAddress);
			this.Controls.Add(this.btSave);
			this.Controls.Add(this.deviceBusAddressLabel);
			this.Controls.Add(this.externalDeviceBrandLabel);
			this.Controls.Add(this.btEditTypes);
			this.Controls.Add(this.externalDeviceRemarksLabel);
			this.Controls.Add(this.btTest);
			this.Controls.Add(this.tbRemarks);
			this.Controls.Add(this.cbModel);
			this.Name = "ModbusMeterPage";
			this.OnShow += new Valnelix.UI.Wizard.Controls.PWWizardPage.PageHandledEventHandler(this.ModbusMeterPage_OnShow);
			this.pnResult.ResumeLayout(false);
			this.pnResult.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

        }
    }
}
