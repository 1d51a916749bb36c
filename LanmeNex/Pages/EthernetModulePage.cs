/*
 * Lets the user choose an Ethernet module type, enter its host, port, time-out, remarks and name,
 * test the connection, and store the device in the meter XML. Each time the page is shown,
 * BuildList fills the model box from the module settings XML, and then UpdateFields loads
 * CurrentDevice into the controls. This order matters because UpdateFields picks its selection
 * from the items BuildList adds. CurrentDevice, CurrentEthernetSetting and both XML documents come
 * from the base wizard page and are shared with the other pages. The selection-change and Leave
 * handlers keep a generated "model@host:port" name in step with the fields. SaveFields validates
 * the fields before anything is written.
 */
using System;
using System.Windows.Forms;
using Valnelix.UI;
using Valnelix.UI.Wizard;
using Valnelix.UI.Wizard.Controls;
using Valnelix.UI.Controls;
using Valnelix.ExternalDevices.Systems.Modbus;
using Valnelix.ExternalDevices.Helpers;
using System.ComponentModel;
using System.Net.NetworkInformation;
using System.Threading;
using System.Text.RegularExpressions;
using Valnelix.Util;

namespace LanmeNex.Pages
{
    /// <summary>
    /// The EthernetModulePage provides for creating and editing Ethernet modules.
    /// </summary>
    public class EthernetModulePage : MeterWizardPage
    {
        private Valnelix.UI.Controls.PWRtfBox pwRtfBox1;
        private Valnelix.UI.Controls.PWImageControl btSave;
        private System.Windows.Forms.TextBox tbRemarks;
        private System.Windows.Forms.Label externalDeviceRemarksLabel;
        private System.Windows.Forms.TextBox tbHost;
        private System.Windows.Forms.Label externalDeviceBrandLabel;
        private System.Windows.Forms.Label externalDeviceLabel;
        private System.Windows.Forms.Label label2;
        private Valnelix.UI.Controls.PWNumberBox tbTimeOut;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox cbModel;
        private Valnelix.UI.Controls.PWImageControl btTest;
        private Valnelix.UI.Controls.PWNumberBox tbPort;
        private Valnelix.UI.Controls.PWImageControl btEditTypes;
        private System.Windows.Forms.TextBox tbName;
        /// <summary>
        /// Fires every 3000 ms once enabled; it belongs to the components container, so Dispose
        /// releases it along with the page.
        /// </summary>
        private System.Windows.Forms.Timer tmTestTimer;

        /// <summary>
        /// Holds the device from the last connection test, so the next test can disconnect it first
        /// if it is still connected.
        /// </summary>
        Valnelix.ExternalDevices.Generic.Ethernet.EthernetModule _device = null;

        #region Constructor

        /// <summary>
        /// Disposing components also disposes the test timer, because the timer was created with
        /// that container.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Holds the non-control components; tmTestTimer is the only one added here.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Besides layout, this wires the handlers: Leave on both tbHost and tbPort goes to
        /// tbHost_Leave, and OnShow drives loading each time the page appears.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EthernetModulePage));
            this.pwRtfBox1 = new Valnelix.UI.Controls.PWRtfBox();
            this.btEditTypes = new Valnelix.UI.Controls.PWImageControl();
            this.btTest = new Valnelix.UI.Controls.PWImageControl();
            this.tbPort = new Valnelix.UI.Controls.PWNumberBox();
            this.label2 = new System.Windows.Forms.Label();
            this.tbTimeOut = new Valnelix.UI.Controls.PWNumberBox();
            this.label1 = new System.Windows.Forms.Label();
            this.cbModel = new System.Windows.Forms.ComboBox();
            this.btSave = new Valnelix.UI.Controls.PWImageControl();
            this.tbRemarks = new System.Windows.Forms.TextBox();
            this.externalDeviceRemarksLabel = new System.Windows.Forms.Label();
            this.tbHost = new System.Windows.Forms.TextBox();
            this.externalDeviceBrandLabel = new System.Windows.Forms.Label();
            this.externalDeviceLabel = new System.Windows.Forms.Label();
            this.tbName = new System.Windows.Forms.TextBox();
            this.tmTestTimer = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // pwRtfBox1
            // 
            this.pwRtfBox1.Dock = System.Windows.Forms.DockStyle.Top;
            this.pwRtfBox1.Location = new System.Drawing.Point(4, 0);
            this.pwRtfBox1.Name = "pwRtfBox1";
            this.pwRtfBox1.Rtf = "{\\rtf1\\ansi\\ansicpg1252\\deff0\\deflang1043{\\fonttbl{\\f0\\fnil\\fcharset0 Microsoft Sans" +
                " Serif;}}\r\n\\viewkind4\\uc1\\pard\\f0\\fs17\\{rtf:Ethernet module settings.\\}\\par\r\n}\r" +
                "\n";
            this.pwRtfBox1.Size = new System.Drawing.Size(484, 59);
            this.pwRtfBox1.TabIndex = 2;
            // 
            // btEditTypes
            // 
            this.btEditTypes.BackColor = System.Drawing.Color.Transparent;
            this.btEditTypes.Font = Valnelix.UI.Util.Font;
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
            this.btTest.Font = Valnelix.UI.Util.Font;
            this.btTest.ForeColor = System.Drawing.Color.Black;
            this.btTest.Image = ((System.Drawing.Image)(resources.GetObject("btTest.Image")));
            this.btTest.ImageInflation = 0;
            this.btTest.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.btTest.Location = new System.Drawing.Point(164, 243);
            this.btTest.Name = "btTest";
            this.btTest.Size = new System.Drawing.Size(90, 21);
            this.btTest.StatusLocation = new System.Drawing.Point(0, 0);
            this.btTest.StatusSize = 0;
            this.btTest.TabIndex = 8;
            this.btTest.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.btTest.TextTop = 0;
            this.btTest.Title = "{Test}";
            this.btTest.Click += new System.EventHandler(this.btTest_Click);
            // 
            // tbPort
            // 
            this.tbPort.AcceptNegative = false;
            this.tbPort.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tbPort.FormatString = "0";
            this.tbPort.Location = new System.Drawing.Point(325, 119);
            this.tbPort.MaxLength = 12;
            this.tbPort.Name = "tbPort";
            this.tbPort.Size = new System.Drawing.Size(37, 21);
            this.tbPort.TabIndex = 4;
            this.tbPort.Text = "502";
            this.tbPort.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.tbPort.Value = 502;
            this.tbPort.Leave += new System.EventHandler(this.tbHost_Leave);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(413, 122);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(54, 13);
            this.label2.TabIndex = 6;
            this.label2.Text = "{minutes}";
            // 
            // tbTimeOut
            // 
            this.tbTimeOut.AcceptNegative = false;
            this.tbTimeOut.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tbTimeOut.FormatString = "0";
            this.tbTimeOut.Location = new System.Drawing.Point(374, 119);
            this.tbTimeOut.MaxLength = 12;
            this.tbTimeOut.Name = "tbTimeOut";
            this.tbTimeOut.Size = new System.Drawing.Size(37, 21);
            this.tbTimeOut.TabIndex = 5;
            this.tbTimeOut.Text = "10";
            this.tbTimeOut.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.tbTimeOut.Value = 10;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(1, 121);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(128, 13);
            this.label1.TabIndex = 126;
            this.label1.Text = "{Host/IP, Port, Time out}";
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
            this.btSave.Font = Valnelix.UI.Util.Font;
            this.btSave.ForeColor = System.Drawing.Color.Black;
            this.btSave.Image = ((System.Drawing.Image)(resources.GetObject("btSave.Image")));
            this.btSave.ImageInflation = 0;
            this.btSave.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.btSave.Location = new System.Drawing.Point(381, 243);
            this.btSave.Name = "btSave";
            this.btSave.Size = new System.Drawing.Size(90, 21);
            this.btSave.StatusLocation = new System.Drawing.Point(0, 0);
            this.btSave.StatusSize = 0;
            this.btSave.TabIndex = 9;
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
            this.tbRemarks.Size = new System.Drawing.Size(307, 76);
            this.tbRemarks.TabIndex = 7;
            // 
            // externalDeviceRemarksLabel
            // 
            this.externalDeviceRemarksLabel.AutoSize = true;
            this.externalDeviceRemarksLabel.Location = new System.Drawing.Point(1, 147);
            this.externalDeviceRemarksLabel.Name = "externalDeviceRemarksLabel";
            this.externalDeviceRemarksLabel.Size = new System.Drawing.Size(58, 13);
            this.externalDeviceRemarksLabel.TabIndex = 65;
            this.externalDeviceRemarksLabel.Text = "{Remarks}";
            // 
            // tbHost
            // 
            this.tbHost.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tbHost.Location = new System.Drawing.Point(164, 119);
            this.tbHost.Name = "tbHost";
            this.tbHost.Size = new System.Drawing.Size(148, 21);
            this.tbHost.TabIndex = 3;
            this.tbHost.Leave += new System.EventHandler(this.tbHost_Leave);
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
            this.externalDeviceLabel.Size = new System.Drawing.Size(44, 13);
            this.externalDeviceLabel.TabIndex = 79;
            this.externalDeviceLabel.Text = "{Name}";
            // 
            // tbName
            // 
            this.tbName.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tbName.Location = new System.Drawing.Point(164, 63);
            this.tbName.Name = "tbName";
            this.tbName.Size = new System.Drawing.Size(307, 21);
            this.tbName.TabIndex = 0;
            // 
            // tmTestTimer
            // 
            this.tmTestTimer.Interval = 3000;
            this.tmTestTimer.Tick += new System.EventHandler(this.tmTestTimer_Tick);
            // 
            // EthernetModulePage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.Controls.Add(this.btEditTypes);
            this.Controls.Add(this.tbName);
            this.Controls.Add(this.btTest);
            this.Controls.Add(this.externalDeviceLabel);
            this.Controls.Add(this.tbPort);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.tbTimeOut);
            this.Controls.Add(this.pwRtfBox1);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btSave);
            this.Controls.Add(this.cbModel);
            this.Controls.Add(this.externalDeviceBrandLabel);
            this.Controls.Add(this.tbHost);
            this.Controls.Add(this.tbRemarks);
            this.Controls.Add(this.externalDeviceRemarksLabel);
            this.Name = "EthernetModulePage";
            this.BeforePreviousPage += new Valnelix.UI.Wizard.Controls.PWWizardPage.PageCancelEventHandler(EthernetModulePage_BeforePreviousPage);
            this.OnShow += new Valnelix.UI.Wizard.Controls.PWWizardPage.PageHandledEventHandler(this.EthernetModulePage_OnShow);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        #endregion
   
        public EthernetModulePage()
        {
            // All event handlers are attached here, so they are live before the wizard first shows
            // the page.
            this.InitializeComponent();
        }


        /// <summary>
        /// Runs each time the wizard shows this page, so the model list is rebuilt and the fields
        /// reloaded on every visit, including the return from the model-type page.
        /// </summary>
        private void EthernetModulePage_OnShow(object sender, Valnelix.UI.Wizard.Controls.PageHandledEventArgs e)
        {
            if (Visible)
            {
                // Only Back and Cancel are enabled; the module is stored through the Save button,
                // which goes back on success.
                Wizard.EnabledNavigationButtons = (Valnelix.UI.Wizard.Forms.WizardForm.NavigationButtons.Back | Valnelix.UI.Wizard.Forms.WizardForm.NavigationButtons.Cancel);
                BuildList();

                // CurrentDevice may still be null for a new module; UpdateFields then creates a
                // blank device and stores it back.
                UpdateFields(this.CurrentDevice);
            }
        }

        private void btSave_Click(object sender, EventArgs e)
        {
            // Goes back only after a successful save, so the page stays open when validation fails
            // and its message has been shown.
            if (this.SaveFields(this.CurrentDevice)) Wizard.GoBack();
        }

        internal void UpdateFields(EthernetDevice setting)
        {
            // A null device is replaced by a new empty one so the fields can be filled and
            // CurrentDevice is never left null here.
            if (setting == null)
            {
                setting = new EthernetDevice("");
            }
            this.CurrentDevice = setting;

            if (String.IsNullOrEmpty(setting.Name) && (!String.IsNullOrEmpty(setting.Model)) && (!String.IsNullOrEmpty(setting.Host)))
                setting.Name = String.Format("{0}@{1}:{2}", setting.Model, setting.Host, setting.Port);

            tbName.Text = setting.Name;
            // The stored model GUID wins over the stored model text: when the settings still hold
            // that GUID, the model name is refreshed from them.
            EthernetSettings et = (setting.ModelGuid == null) ? null : WizardUtils.GetEthernetSettingByGUId(ModuleSettingsXmlDoc, setting.ModelGuid);
            if (et != null)
                setting.Model = et.Name;
            // Spaces and dashes are dropped on both sides, so "MX 10" and "MX-10" match the same
            // list entry. A matching GUID also selects the item.
            string ss = setting.Model.Replace(" ", "").Replace("-", "");
            // If nothing matches, the box stays empty after BuildList cleared it, and a save is
            // then refused at the model check.
            foreach (object o in cbModel.Items)
            {
                if (!(o is EthernetSettings)) continue;
                EthernetSettings e = (EthernetSettings)o;
                string name = e.Name.Replace(" ", "").Replace("-", "");
                if ((e.Guid == setting.ModelGuid) || (name == ss))
                {
                    // Setting SelectedItem raises cbModel_SelectedIndexChanged, which writes the
                    // item's Name into the device's Model. At that moment tbHost still shows its
                    // earlier text, because the host is loaded after this loop.
                    cbModel.SelectedItem = o;
                    break;
                }
            }

            tbHost.Text = setting.Host;
            // The port and time-out boxes take the stored numbers directly, replacing their
            // design-time defaults of 502 and 10.
            tbPort.Value = setting.Port;
            tbTimeOut.Value = setting.SocketTimeout;
            tbRemarks.Text = setting.Remarks;
            cbModel.Focus();
        }


        /// <summary>
        /// Returns false without saving on any invalid field or exception; the device object may
        /// already hold some of the new values by then.
        /// </summary>
        internal bool SaveFields(EthernetDevice setting)
        {
            // A null device is refused silently, with no message shown.
            if (setting == null)
                return false;
            try
            {
                // Model and GUID are taken from the selected list item, not from the text matched
                // on load.
                EthernetSettings ss = cbModel.SelectedItem as EthernetSettings;
                if (ss == null)
                {
                    PWMessageBox.Show(this, this._F("{'{0}' is invalid or empty.}", this._T("{Model / Type}")), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                setting.Model = ss.Model;
                setting.ModelGuid = ss.Guid;


                if (tbHost.Text == "")
                {
                    PWMessageBox.Show(this, this._F("{'{0}' is invalid or empty.}", this._T("{Host}")), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                setting.Host = tbHost.Text;


                // Each number box conversion has its own catch, so the error message names the
                // failing field. Failures elsewhere reach the outer catch, which shows nothing.
                try
                {
                    setting.Port = (int)tbPort.Value;
                }
                catch
                {
                    PWMessageBox.Show(this, this._F("{'{0}' is invalid or empty.}", this._T("{Port}")), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }


                try
                {
                    setting.SocketTimeout = (int)tbTimeOut.Value;
                }
                catch
                {
                    PWMessageBox.Show(this, this._F("{'{0}' is invalid or empty.}", this._T("{Time-out}")), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }


                // An empty name box gets the generated name; otherwise the typed name is kept with
                // every character outside letters, digits and _ , . - @ : removed.
                if (String.IsNullOrEmpty(tbName.Text))
                    setting.Name = String.Format("{0}@{1}:{2}", setting.Model, setting.Host, setting.Port);
                else
                    setting.Name = Regex.Replace(tbName.Text, "[^a-zA-Z0-9_\\,\\.\\-\\@\\:]", "");


                // Writing to the meter XML is the last step, so nothing is stored unless every
                // check above passed.
                WizardUtils.SetEthernetDeviceElement(setting, MetersXmlDoc);

                return true;
            }
            catch (Exception)
            {
                // Example: if writing to the meter XML throws, the method returns false with no
                // message, and the device keeps the values already copied into it.
                return false;
            }
        }


        /// <summary>
        /// This function builds the list of available devices found in settings file under settings/meters/ethernetmodule.
        /// </summary>
        private void BuildList()
        {
            // Clearing the list drops the selection; UpdateFields must run after this to select
            // the device's model again.
            cbModel.Items.Clear();
            // DisplayMember makes the box show each settings object's Name property.
            cbModel.DisplayMember = "Name";
            cbModel.ValueMember = "Guid";

            EthernetSettings[]  ethernetSettings = WizardUtils.GetEthernetSettings(ModuleSettingsXmlDoc);
            foreach (EthernetSettings es in ethernetSettings)
            {
                // Null entries returned from the settings XML are skipped, so every item in the
                // box is an EthernetSettings.
                if (es != null) cbModel.Items.Add(es);
            }
        }

        private void btEditTypes_Click(object sender, EventArgs e)
        {
            // Passes the current selection to the type page; null when nothing is selected.
            CurrentEthernetSetting = cbModel.SelectedItem as EthernetSettings;
            // The type page is addressed by its class name. On return, OnShow rebuilds the list,
            // so types added or renamed there appear here.
            Wizard.GotoPage(typeof(EthernetModuleTypePage).Name);
        }


        private void EthernetModulePage_BeforePreviousPage(object sender, CancelEventArgs e)
        {

        }


        private void cbModel_SelectedIndexChanged(object sender, EventArgs e)
        {
            EthernetSettings es = cbModel.SelectedItem as EthernetSettings;
            if (es == null)
            {
                // With no valid selection the model is cleared, so a later save is refused on the
                // model check.
                this.CurrentDevice.Model = "";
                return;
            }
            // Fills in a name only when the name box is empty and a host is typed, so a name the
            // user typed is never overwritten here.
            if (tbName.Text.Length == 0 && tbHost.Text.Length > 0)
                tbName.Text = Regex.Replace(String.Format("{0}@{1}:{2}", es.Name, tbHost.Text, tbPort.Value), "[^a-zA-Z0-9_\\,\\.\\-\\@\\:]", "");
            // Here the device's Model takes the item's Name, while SaveFields later stores the
            // item's Model and Guid.
            this.CurrentDevice.Model = es.Name;
        }

        /// <summary>
        /// Shared by the host and port boxes. A name still shaped like "model@host:port" is
        /// rebuilt, so it follows changes to host or port; other names are left alone.
        /// </summary>
        private void tbHost_Leave(object sender, EventArgs e)
        {
            EthernetSettings es = cbModel.SelectedItem as EthernetSettings;
            if (es != null && ((tbName.Text.Length == 0 && tbHost.Text.Length > 0) || (tbName.Text.Contains("@") && tbName.Text.Contains(":"))))
                tbName.Text = Regex.Replace(String.Format("{0}@{1}:{2}", es.Name, tbHost.Text, tbPort.Value), "[^a-zA-Z0-9_\\,\\.\\-\\@\\:]", "");
        }

        private void btTest_Click(object sender, EventArgs e)
        {
            this.Test();
        }

        private void Test()
        {
            EthernetSettings es = cbModel.SelectedItem as EthernetSettings;
            // Without a selected model, the test does nothing and shows no message.
            if (es == null) return;
            try
            {
                // Drops any connection left from an earlier test before a new device object is
                // made.
                if (_device != null && _device.IsConnected) _device.Disconnect();
                // Only the presence of CurrentDevice is checked. Host and port are read from the
                // boxes, so values not yet saved can be tested.
                EthernetDevice setting = this.CurrentDevice;
                if (setting == null) return;

                string ms = es.Name.ToLower();
                // The ping comes first, so a host that does not answer fails quickly before any
                // Modbus TCP connect.
                if (Tcp.Ping(tbHost.Text) == false) { PWMessageBox.Show(Wizard, this._F("{Host '{0}' did not respond.}", tbHost.Text), MessageBoxButtons.OK, MessageBoxIcon.Error); return; }
                // The new device replaces the previous one in _device, which the next test checks
                // and disconnects if needed.
                _device = new Valnelix.ExternalDevices.Systems.Modbus.ModbusDevice("%TMP%", tbHost.Text, (int)tbPort.Value);
                // Success means only that a TCP connection opened; no Modbus request is sent
                // before disconnecting.
                _device.ConnectTcp();
                // Disconnecting right after the connect means a successful test leaves no open
                // connection behind.
                _device.Disconnect();
                PWMessageBox.Show(Wizard, this._F("{Connection successful with host '{0}' on port {1}}", tbHost.Text, tbPort.Text), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                // Any failure from ping, connect or disconnect ends up here with its message shown
                // on the wizard.
                PWMessageBox.Show(Wizard, this._F("{Error:\n{0}}", ex.Message), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
        }

        /// <summary>
        /// Runs on each timer tick once the timer is enabled; the handler body is empty, so ticks
        /// change nothing.
        /// </summary>
        private void tmTestTimer_Tick(object sender, EventArgs e)
        {

        }
    }
}
