/*
 * A wizard page for managing Ethernet module type definitions held in the shared XML document. The
 * user can pick one, edit its brand, model and remarks, save it, delete it, start a blank one, or
 * merge definitions from an XML file. Showing the page rebuilds the list from the document and
 * reselects the current setting. Picking an entry loads it through UpdateFields, which also makes
 * it CurrentEthernetSetting. Edits stay in the controls until Save, which filters the brand and
 * model, writes the setting and points CurrentDevice at it before going back.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using Valnelix.ExternalDevices.Helpers;
using Valnelix.UI;
using Valnelix.UI.Controls;
using Valnelix.UI.Wizard.Controls;

namespace LanmeNex.Pages
{
    /// <summary>
    /// Picks, creates, edits, deletes or imports module type definitions stored in
    /// ModuleSettingsXmlDoc. The one being edited is CurrentEthernetSetting in the shared wizard
    /// data.
    /// </summary>
    public class EthernetModuleTypePage : MeterWizardPage
    {
        #region Components Form

        /// <summary>
        /// Disposed in Dispose only when it is non-null.
        /// </summary>
        private IContainer components;

        private PWRtfBox pwRtfBox1;
        private Label externalDeviceLabel;
        /// <summary>
        /// Holds EthernetSettings objects shown by Name, mixed with string placeholders inserted by
        /// btNew_Click; the handlers tell the two apart by the item's type.
        /// </summary>
        private ComboBox cbModuleTypeDefinition;
        /// <summary>
        /// Editable; it offers the distinct brands gathered by BuildList, but any text may be
        /// typed, and that text is filtered on save.
        /// </summary>
        private ComboBox cbBrandName;
        private TextBox tbRemarks;
        private Label externalDeviceRemarksLabel;
        private TextBox tbModelType;
        private Label externalDeviceModelLabel;
        private Label externalDeviceBrandLabel;
        private PWImageControl btSave;
        private PWImageControl btLoadFile;
        private PWImageControl btNew;
        private PWImageControl btDelete;

        #endregion Components Form

        /// <summary>
        /// No data is loaded here; the list is filled only when the page is shown.
        /// </summary>
        public EthernetModuleTypePage()
        {
            InitializeComponent();
        }

        private void EthernetModuleTypePage_OnShow(object sender, PageHandledEventArgs e)
        {
            // The list is rebuilt on every show so it reflects the document. ShowSetting must
            // follow BuildList because it searches the rebuilt items.
            if (Visible)
            {
                Wizard.EnabledNavigationButtons = Valnelix.UI.Wizard.Forms.WizardForm.NavigationButtons.Back |
                                                  Valnelix.UI.Wizard.Forms.WizardForm.NavigationButtons.Next;
                BuildList();
                ShowSetting(CurrentEthernetSetting);
            }
        }

        private void cbModuleTypeDefinition_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // The "<New>" placeholder is a string, so selecting it gives null here, which disables
            // New and Delete.
            var selected = cbModuleTypeDefinition.SelectedItem as EthernetSettings;
            // New is disabled while a placeholder is selected, so a second placeholder cannot be
            // stacked on top of an unsaved one.
            btNew.Enabled = !(selected is null);
            btDelete.Enabled = !(selected is null) && !selected.ReadOnly;
            // Reselecting the current setting is ignored, so the fields are not reloaded over
            // unsaved edits.
            if (selected is null || selected.Guid == null || cbModuleTypeDefinition.SelectedItem == CurrentEthernetSetting)
                return;
            // This makes the selection current and reloads the fields, so unsaved edits to the
            // previously selected setting are dropped from the controls.
            UpdateFields(cbModuleTypeDefinition.SelectedItem as EthernetSettings);
        }

        private void btSave_Click(object sender, System.EventArgs e)
        {
            // The page is left only when validation passed and the setting was written to the
            // document.
            if (SaveFields(CurrentEthernetSetting))
                Wizard.GoBack();
        }

        private void btDeleteTypeDefinition_Click(object sender, System.EventArgs e)
        {
            if (CurrentEthernetSetting is null)
                return;
            // Keeps the same position after removal, or the last item if the removed one was last.
            // For example, with 3 items, deleting index 2 selects index 1.
            var Index = cbModuleTypeDefinition.SelectedIndex;
            // The element is removed from the document first, then from the list; the removed
            // object stays current until UpdateFields below replaces it.
            WizardUtils.RemoveEthernetSettingElement(CurrentEthernetSetting, ModuleSettingsXmlDoc);
            cbModuleTypeDefinition.Items.Remove(cbModuleTypeDefinition.SelectedItem);
            // no ethernet settings left? add one
            if (cbModuleTypeDefinition.Items.Count == 0)
                btNew_Click(null, null);
            // This selects index 0 and makes a blank setting current. Setting SelectedIndex on the
            // next line then raises SelectedIndexChanged, which loads that entry if it is a real
            // setting.
            UpdateFields(null);
            cbModuleTypeDefinition.SelectedIndex = Index < cbModuleTypeDefinition.Items.Count
                                                    ? Index : cbModuleTypeDefinition.Items.Count - 1;
        }

        private void btLoadFile_Click(object sender, System.EventArgs e)
        {
            var dlg = new OpenFileDialog();
            dlg.DefaultExt = ".xml";
            dlg.Filter = "*.xml|*.xml|*.*|*.*";
            dlg.CheckFileExists = true;
            dlg.FilterIndex = 0;
            // A cancelled dialog leaves the document and list untouched.
            if (dlg.ShowDialog() != DialogResult.OK)
                return;
            XmlDocument modsettings = new XmlDocument();
            // External resources referenced by the chosen file are not fetched while loading.
            modsettings.XmlResolver = null;
            try
            {
                modsettings.Load(dlg.FileName);
            }
            catch (Exception ex) when (ex is XmlException || ex is IOException || ex is UnauthorizedAccessException)
            {
                PWMessageBox.Show(this, ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            int imports = 0;
            int replaces = 0;
            // Null entries in the returned array are skipped, as in BuildList.
            foreach (EthernetSettings setting in WizardUtils.GetEthernetSettings(modsettings))
            {
                if (setting is null)
                    continue;
                // A Guid already present counts as replaced, any other as added. Both go through
                // SetEthernetSettingElement.
                if (WizardUtils.GetEthernetSettingByGUId(ModuleSettingsXmlDoc, setting.Guid) != null)
                    replaces += 1;
                else
                    imports += 1;
                WizardUtils.SetEthernetSettingElement(setting, ModuleSettingsXmlDoc);
            }
            // The list is rebuilt so that imported entries appear, and the first entry is selected
            // afterwards whatever ShowSetting matched.
            BuildList();
            ShowSetting(CurrentEthernetSetting);
            cbModuleTypeDefinition.SelectedIndex = 0;
            // For example, a file with three settings, one whose Guid already exists, reports 2
            // added and 1 replaced.
            PWMessageBox.Show(this, _F("{0} Types were added.\n{1} Types where replaced.", imports, replaces),
                                      MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        /// <summary>
        /// Null stands for a fresh empty setting and selects the first entry. A read-only setting
        /// locks the brand, model and remarks fields and the Save and Delete buttons.
        /// </summary>
        private void UpdateFields(EthernetSettings setting)
        {
            if (setting is null)
            {
                setting = new EthernetSettings(string.Empty);
                // If this changes the selection, the handler may first run UpdateFields for a real
                // first item. The lines below then overwrite that, so the blank setting ends up
                // current.
                cbModuleTypeDefinition.SelectedIndex = 0;
            }
            CurrentEthernetSetting = setting;
            cbBrandName.SelectedItem = setting.Brand;
            tbModelType.Text = setting.Model;
            tbRemarks.Text = setting.Remarks;

            cbBrandName.Enabled = !setting.ReadOnly;
            tbModelType.ReadOnly = setting.ReadOnly;
            tbRemarks.ReadOnly = setting.ReadOnly;
            btSave.Enabled = !setting.ReadOnly;
            btDelete.Enabled = !setting.ReadOnly;
        }

        /// <summary>
        /// Refills the type list from the document. cbBrandName is never cleared, so brands
        /// collected on earlier builds remain, without duplicates.
        /// </summary>
        private void BuildList()
        {
            cbModuleTypeDefinition.Items.Clear();
            // Makes the combo display each setting's Name; string placeholders display as
            // themselves.
            cbModuleTypeDefinition.DisplayMember = "Name";
            EthernetSettings[] settings = WizardUtils.GetEthernetSettings(ModuleSettingsXmlDoc);
            foreach (var setting in settings)
            {
                if (setting is null)
                    continue;
                cbModuleTypeDefinition.Items.Add(setting);
                if (!cbBrandName.Items.Contains(setting.Brand))
                    cbBrandName.Items.Add(setting.Brand);
            }
            // no ethernet settings? add one
            if (cbModuleTypeDefinition.Items.Count == 0)
                btNew_Click(null, null);
        }

        internal void ShowSetting(EthernetSettings setting)
        {
            if (setting is null)
            {
                // If index 0 is a placeholder, the cast yields null and UpdateFields makes a blank
                // setting current.
                cbModuleTypeDefinition.SelectedIndex = 0;
                UpdateFields(cbModuleTypeDefinition.SelectedItem as EthernetSettings);
                return;
            }
            // Matches by Guid, or by name ignoring spaces, hyphens and case; for example "Acme - X
            // 1" matches "acmex1". The first match wins.
            string match = setting.Name.Replace(" ", "").Replace("-", "").ToLower();
            // If no item matches, the loop ends with the selection and fields unchanged.
            foreach (var item in cbModuleTypeDefinition.Items)
                if (item is EthernetSettings test)
                {
                    string name = test.Name.Replace(" ", "").Replace("-", "").ToLower();
                    if (test.Guid == setting.Guid || name == match)
                    {
                        cbModuleTypeDefinition.SelectedItem = item;
                        UpdateFields((EthernetSettings)item);
                        break;
                    }
                }
        }

        private bool SaveFields(EthernetSettings setting)
        {
            // Brand keeps letters, digits and _ , . -; model also keeps ; and :. For example "Acme
            // Co." becomes "AcmeCo.". If filtering leaves a field empty, nothing is saved.
            setting.Brand = Regex.Replace(cbBrandName.Text, "[^a-zA-Z0-9_\\,\\.\\-]", "");
            setting.Model = Regex.Replace(tbModelType.Text, "[^a-zA-Z0-9_\\.\\,\\;\\:\\-]", "");
            if (string.IsNullOrEmpty(setting.Brand))
            {
                PWMessageBox.Show(this, _F("{'{0}' is invalid or empty.}", _T("{Brand}")),
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            if (string.IsNullOrEmpty(setting.Model))
            {
                PWMessageBox.Show(this, _F("{'{0}' is invalid or empty.}", _T("{Model / Type}")),
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            // For example "AcmeCo.-X1". CurrentDevice then refers to this type by both name and
            // Guid.
            setting.Name = string.Format("{0}-{1}", setting.Brand, setting.Model);
            // Remarks are stored as typed, without filtering.
            setting.Remarks = tbRemarks.Text;
            // The same call handles both new and existing settings, as in the import.
            WizardUtils.SetEthernetSettingElement(setting, ModuleSettingsXmlDoc);
            CurrentDevice.Model = setting.Name;
            CurrentDevice.ModelGuid = setting.Guid;
            // Returns true only after the document write and the CurrentDevice update.
            return true;
        }

        private void btNew_Click(object sender, System.EventArgs e)
        {
            // The new entry is a string placeholder at index 0 until saved. UpdateFields(null)
            // makes an empty setting current.
            cbModuleTypeDefinition.Items.Insert(0, _T("{<New>}"));
            // This raises SelectedIndexChanged, which sees a string and disables New and Delete.
            cbModuleTypeDefinition.SelectedIndex = 0;
            UpdateFields(null);
        }

        private void tbModelType_TextChanged(object sender, System.EventArgs e)
        {
            // The model filter here omits ; and : which SaveFields keeps. For example, brand
            // "Acme" with model "X:1" shows "Acme-X1" while typing, but Save stores "Acme-X:1".
            string name = string.Format("{0}-{1}",
                    Regex.Replace(cbBrandName.Text, "[^a-zA-Z0-9_\\,\\.\\-]", ""),
                    Regex.Replace(tbModelType.Text, "[^a-zA-Z0-9_\\,\\.\\-]", ""));
            // This also runs on brand changes. A placeholder's text is replaced; for a setting,
            // Name is changed and the item reassigned so the combo shows the new text.
            if (cbModuleTypeDefinition.SelectedItem is string)
            {
                cbModuleTypeDefinition.Items[cbModuleTypeDefinition.SelectedIndex] = name;
            }
            else if (cbModuleTypeDefinition.SelectedItem is EthernetSettings item)
            {
                // Only the in-memory object is renamed; the document keeps the old name until Save
                // writes it.
                item.Name = name;
                cbModuleTypeDefinition.Items[cbModuleTypeDefinition.SelectedIndex] = item;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Besides creating the controls, this wires the brand combo's SelectedIndexChanged and
        /// TextUpdate events to tbModelType_TextChanged, so brand edits also rename the selected
        /// entry, and hooks OnShow to EthernetModuleTypePage_OnShow.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EthernetModuleTypePage));
            this.pwRtfBox1 = new Valnelix.UI.Controls.PWRtfBox();
            this.externalDeviceLabel = new System.Windows.Forms.Label();
            this.cbModuleTypeDefinition = new System.Windows.Forms.ComboBox();
            this.btDelete = new Valnelix.UI.Controls.PWImageControl();
            this.btNew = new Valnelix.UI.Controls.PWImageControl();
            this.btSave = new Valnelix.UI.Controls.PWImageControl();
            this.cbBrandName = new System.Windows.Forms.ComboBox();
            this.tbRemarks = new System.Windows.Forms.TextBox();
            this.externalDeviceRemarksLabel = new System.Windows.Forms.Label();
            this.tbModelType = new System.Windows.Forms.TextBox();
            this.externalDeviceModelLabel = new System.Windows.Forms.Label();
            this.externalDeviceBrandLabel = new System.Windows.Forms.Label();
            this.btLoadFile = new Valnelix.UI.Controls.PWImageControl();
            this.SuspendLayout();
            // 
            // pwRtfBox1
            // 
            this.pwRtfBox1.Dock = System.Windows.Forms.DockStyle.Top;
            this.pwRtfBox1.Location = new System.Drawing.Point(4, 0);
            this.pwRtfBox1.Name = "pwRtfBox1";
            this.pwRtfBox1.Rtf = "{\\rtf1\\ansi\\ansicpg1252\\deff0\\deflang1043{\\fonttbl{\\f0\\fnil\\fcharset0 Microsoft S" +
    "ans Serif;}}\r\n\\viewkind4\\uc1\\pard\\f0\\fs17\\{rtf:Ethernet module type definitions." +
    "\\}\\par\r\n}\r\n";
            this.pwRtfBox1.Size = new System.Drawing.Size(484, 59);
            this.pwRtfBox1.TabIndex = 1;
            // 
            // externalDeviceLabel
            // 
            this.externalDeviceLabel.AutoSize = true;
            this.externalDeviceLabel.Location = new System.Drawing.Point(1, 65);
            this.externalDeviceLabel.Name = "externalDeviceLabel";
            this.externalDeviceLabel.Size = new System.Drawing.Size(44, 13);
            this.externalDeviceLabel.TabIndex = 67;
            this.externalDeviceLabel.Text = "{Name}";
            // 
            // cbModuleTypeDefinition
            // 
            this.cbModuleTypeDefinition.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbModuleTypeDefinition.FormattingEnabled = true;
            this.cbModuleTypeDefinition.Location = new System.Drawing.Point(164, 62);
            this.cbModuleTypeDefinition.Name = "cbModuleTypeDefinition";
            this.cbModuleTypeDefinition.Size = new System.Drawing.Size(202, 21);
            this.cbModuleTypeDefinition.TabIndex = 0;
            this.cbModuleTypeDefinition.SelectedIndexChanged += new System.EventHandler(this.cbModuleTypeDefinition_SelectedIndexChanged);
            // 
            // btDelete
            // 
            this.btDelete.BackColor = System.Drawing.Color.Transparent;
            this.btDelete.Font = Valnelix.UI.Util.Font;
            this.btDelete.ForeColor = System.Drawing.Color.Black;
            this.btDelete.Image = ((System.Drawing.Image)(resources.GetObject("btDelete.Image")));
            this.btDelete.ImageInflation = 0;
            this.btDelete.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.btDelete.Location = new System.Drawing.Point(260, 243);
            this.btDelete.Name = "btDelete";
            this.btDelete.Size = new System.Drawing.Size(90, 21);
            this.btDelete.StatusLocation = new System.Drawing.Point(0, 0);
            this.btDelete.StatusSize = 0;
            this.btDelete.TabIndex = 6;
            this.btDelete.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.btDelete.TextTop = 0;
            this.btDelete.Title = "{Delete}";
            this.btDelete.Click += new System.EventHandler(this.btDeleteTypeDefinition_Click);
            // 
            // btNew
            // 
            this.btNew.BackColor = System.Drawing.Color.Transparent;
            this.btNew.Font = Valnelix.UI.Util.Font;
            this.btNew.ForeColor = System.Drawing.Color.Black;
            this.btNew.Image = ((System.Drawing.Image)(resources.GetObject("btNew.Image")));
            this.btNew.ImageInflation = 0;
            this.btNew.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.btNew.Location = new System.Drawing.Point(164, 243);
            this.btNew.Name = "btNew";
            this.btNew.Size = new System.Drawing.Size(90, 21);
            this.btNew.StatusLocation = new System.Drawing.Point(0, 0);
            this.btNew.StatusSize = 0;
            this.btNew.TabIndex = 5;
            this.btNew.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.btNew.TextTop = 0;
            this.btNew.Title = "{New}";
            this.btNew.Click += new System.EventHandler(this.btNew_Click);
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
            this.btSave.TabIndex = 7;
            this.btSave.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.btSave.TextTop = 0;
            this.btSave.Title = "{Save}";
            this.btSave.Click += new System.EventHandler(this.btSave_Click);
            // 
            // cbBrandName
            // 
            this.cbBrandName.FormattingEnabled = true;
            this.cbBrandName.Location = new System.Drawing.Point(164, 91);
            this.cbBrandName.Name = "cbBrandName";
            this.cbBrandName.Size = new System.Drawing.Size(307, 21);
            this.cbBrandName.TabIndex = 2;
            this.cbBrandName.SelectedIndexChanged += new System.EventHandler(this.tbModelType_TextChanged);
            this.cbBrandName.TextUpdate += new System.EventHandler(this.tbModelType_TextChanged);
            // 
            // tbRemarks
            // 
            this.tbRemarks.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tbRemarks.Location = new System.Drawing.Point(164, 145);
            this.tbRemarks.Multiline = true;
            this.tbRemarks.Name = "tbRemarks";
            this.tbRemarks.Size = new System.Drawing.Size(307, 54);
            this.tbRemarks.TabIndex = 4;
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
            // tbModelType
            // 
            this.tbModelType.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tbModelType.Location = new System.Drawing.Point(164, 119);
            this.tbModelType.Name = "tbModelType";
            this.tbModelType.Size = new System.Drawing.Size(307, 21);
            this.tbModelType.TabIndex = 3;
            this.tbModelType.TextChanged += new System.EventHandler(this.tbModelType_TextChanged);
            // 
            // externalDeviceModelLabel
            // 
            this.externalDeviceModelLabel.AutoSize = true;
            this.externalDeviceModelLabel.Location = new System.Drawing.Point(1, 121);
            this.externalDeviceModelLabel.Name = "externalDeviceModelLabel";
            this.externalDeviceModelLabel.Size = new System.Drawing.Size(79, 13);
            this.externalDeviceModelLabel.TabIndex = 63;
            this.externalDeviceModelLabel.Text = "{Model / Type}";
            // 
            // externalDeviceBrandLabel
            // 
            this.externalDeviceBrandLabel.AutoSize = true;
            this.externalDeviceBrandLabel.Location = new System.Drawing.Point(1, 94);
            this.externalDeviceBrandLabel.Name = "externalDeviceBrandLabel";
            this.externalDeviceBrandLabel.Size = new System.Drawing.Size(45, 13);
            this.externalDeviceBrandLabel.TabIndex = 61;
            this.externalDeviceBrandLabel.Text = "{Brand}";
            // 
            // btLoadFile
            // 
            this.btLoadFile.BackColor = System.Drawing.Color.Transparent;
            this.btLoadFile.Font = Valnelix.UI.Util.Font;
            this.btLoadFile.ForeColor = System.Drawing.Color.Black;
            this.btLoadFile.Image = ((System.Drawing.Image)(resources.GetObject("btLoadFile.Image")));
            this.btLoadFile.ImageInflation = 0;
            this.btLoadFile.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.btLoadFile.Location = new System.Drawing.Point(381, 62);
            this.btLoadFile.Name = "btLoadFile";
            this.btLoadFile.Size = new System.Drawing.Size(90, 21);
            this.btLoadFile.StatusLocation = new System.Drawing.Point(0, 0);
            this.btLoadFile.StatusSize = 0;
            this.btLoadFile.TabIndex = 1;
            this.btLoadFile.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.btLoadFile.TextTop = 0;
            this.btLoadFile.Title = "{File}";
            this.btLoadFile.Click += new System.EventHandler(this.btLoadFile_Click);
            // 
            // EthernetModuleTypePage
            // 
            this.Controls.Add(this.btDelete);
            this.Controls.Add(this.btLoadFile);
            this.Controls.Add(this.btNew);
            this.Controls.Add(this.btSave);
            this.Controls.Add(this.externalDeviceLabel);
            this.Controls.Add(this.cbBrandName);
            this.Controls.Add(this.cbModuleTypeDefinition);
            this.Controls.Add(this.tbRemarks);
            this.Controls.Add(this.externalDeviceRemarksLabel);
            this.Controls.Add(this.pwRtfBox1);
            this.Controls.Add(this.tbModelType);
            this.Controls.Add(this.externalDeviceBrandLabel);
            this.Controls.Add(this.externalDeviceModelLabel);
            this.Name = "EthernetModuleTypePage";
            this.OnShow += new Valnelix.UI.Wizard.Controls.PWWizardPage.PageHandledEventHandler(this.EthernetModuleTypePage_OnShow);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
