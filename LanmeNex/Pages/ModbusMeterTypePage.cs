/*
 * Edits the Modbus meter type definitions stored in the inherited MeterSettingsXmlDoc. Each
 * definition holds a brand, a model, remarks and four register groups: current usage, total usage,
 * current production and total production. When the page is shown it fills the definition list and
 * selects the definition matching CurrentMeterSetting. Selecting an entry runs UpdateFields, which
 * copies it into the controls and makes it CurrentMeterSetting. Save runs SaveFields, which parses
 * the controls back, writes the entry into the document and points CurrentMeter at it. New, Delete
 * and File import change the document and the list, and the hex checkbox sets the number base used
 * for addresses in both directions.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Valnelix.Utils.Conversions;
using Valnelix.Util;
using Valnelix.UI;
using Valnelix.UI.Wizard;
using Valnelix.UI.Wizard.Controls;
using Valnelix.ExternalDevices.Protocols.ModBus;
using Valnelix.Core.Settings;
using Valnelix.Utils;
using System.Xml;
using System.Text.RegularExpressions;

namespace LanmeNex.Pages
{
    /// <summary>
    /// Page where the meter type can be set.
    /// </summary>
    public class ModbusMeterTypePage : MeterWizardPage
    {
        #region Component Designer generated code
        /// <summary>
        /// Container for designer components. The InitializeComponent shown here never assigns it,
        /// so the null check in Dispose skips it.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private Valnelix.UI.Controls.PWRtfBox pwRtfBox1;
        /// <summary>
        /// Editable combo box, not a drop-down list, so a brand that is not yet in the list can be
        /// typed. Both its selection and its text changes update the live name preview.
        /// </summary>
        private System.Windows.Forms.ComboBox cbBrandName;
        private System.Windows.Forms.TextBox tbRemarks;
        private System.Windows.Forms.Label externalDeviceRemarksLabel;
        private System.Windows.Forms.TextBox tbModelType;
        private System.Windows.Forms.Label externalDeviceModelLabel;
        private System.Windows.Forms.Label externalDeviceBrandLabel;
        private System.Windows.Forms.Label externalDeviceLabel;
        /// <summary>
        /// Holds ModBusSettings objects, shown by their Name through the DisplayMember set in
        /// BuildList. It can also hold the plain "&lt;New&gt;" placeholder string, which
        /// btNew_Click inserts at index 0.
        /// </summary>
        private System.Windows.Forms.ComboBox cbMeterTypeDefinition;
        private System.Windows.Forms.Label energyProductionAddressLabel;
        private System.Windows.Forms.Label powerProductionAddressLabel;
        private System.Windows.Forms.Label energyUsageAddressLabel;
        /// <summary>
        /// Address text boxes are read and shown in hex or decimal according to ckHex. Leaving one
        /// empty makes SaveFields skip that whole register group.
        /// </summary>
        private System.Windows.Forms.TextBox tbTotalProductionAddress;
        private System.Windows.Forms.Label energyProductionLabel;
        private System.Windows.Forms.TextBox tbCurrentProductionAddress;
        private System.Windows.Forms.Label powerProductionLabel;
        private System.Windows.Forms.TextBox tbTotalUsageAddress;
        private System.Windows.Forms.Label energyUsageLabel;
        private System.Windows.Forms.TextBox tbCurrentUsageAddress;
        private System.Windows.Forms.Label powerUsageLabel;
        private System.Windows.Forms.Label externalDeviceRegisterAddressLabel;
        /// <summary>
        /// Multiplier boxes hold a double that SaveFields parses with the current culture. Length
        /// boxes hold a decimal ushort.
        /// </summary>
        private System.Windows.Forms.TextBox tbTotalProductionMultiplier;
        private System.Windows.Forms.TextBox tbTotalProductionLength;
        private System.Windows.Forms.TextBox tbCurrentProductionMultiplier;
        private System.Windows.Forms.TextBox tbCurrentProductionLength;
        private System.Windows.Forms.TextBox tbTotalUsageMultiplier;
        private System.Windows.Forms.TextBox tbTotalUsageLength;
        private System.Windows.Forms.TextBox tbCurrentUsageMultiplier;
        private System.Windows.Forms.TextBox tbCurrentUsageLength;
        private System.Windows.Forms.Label externalDeviceRegisterMulitplierLabel;
        private System.Windows.Forms.Label externalDeviceRegisterLengthLabel;
        /// <summary>
        /// The type combo boxes list short .NET numeric type names. SaveFields prefixes "System."
        /// to them, and UpdateFields strips that prefix again.
        /// </summary>
        private System.Windows.Forms.ComboBox cbTotalProductionType;
        private System.Windows.Forms.ComboBox cbCurrentProductionType;
        private System.Windows.Forms.ComboBox cbTotalUsageType;
        private System.Windows.Forms.ComboBox cbCurrentUsageType;
        private System.Windows.Forms.Label externalDeviceRegisterDataTypeLabel;
        private Valnelix.UI.Controls.PWImageControl btSave;
        private Valnelix.UI.Controls.PWImageControl btLoadFile;
        private Valnelix.UI.Controls.PWImageControl btDelete;
        private Valnelix.UI.Controls.PWImageControl btNew;
        private System.Windows.Forms.Label powerUsageAddressLabel;
        /// <summary>
        /// Starts checked, so addresses are first shown and parsed as hex.
        /// </summary>
        private System.Windows.Forms.CheckBox ckHex;
        /// <summary>
        /// Each panel groups one register's label, address, length, multiplier and type.
        /// UpdateFields enables or disables a whole panel according to the setting's ReadOnly flag.
        /// </summary>
        private Valnelix.UI.Controls.PWPanel pnCurrentUsage;
        private Valnelix.UI.Controls.PWPanel pnTotalUsage;
        private Valnelix.UI.Controls.PWPanel pnCurrentProduction;
        private Valnelix.UI.Controls.PWPanel pnTotalProduction;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Releases the designer container only on an explicit dispose, not during
            // finalization.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ModbusMeterTypePage));
            this.pwRtfBox1 = new Valnelix.UI.Controls.PWRtfBox();
            this.btDelete = new Valnelix.UI.Controls.PWImageControl();
            this.btNew = new Valnelix.UI.Controls.PWImageControl();
            this.btSave = new Valnelix.UI.Controls.PWImageControl();
            this.cbTotalProductionType = new System.Windows.Forms.ComboBox();
            this.cbCurrentProductionType = new System.Windows.Forms.ComboBox();
            this.cbTotalUsageType = new System.Windows.Forms.ComboBox();
            this.cbCurrentUsageType = new System.Windows.Forms.ComboBox();
            this.externalDeviceRegisterDataTypeLabel = new System.Windows.Forms.Label();
            this.tbTotalProductionMultiplier = new System.Windows.Forms.TextBox();
            this.tbTotalProductionLength = new System.Windows.Forms.TextBox();
            this.tbCurrentProductionMultiplier = new System.Windows.Forms.TextBox();
            this.tbCurrentProductionLength = new System.Windows.Forms.TextBox();
            this.tbTotalUsageMultiplier = new System.Windows.Forms.TextBox();
            this.tbTotalUsageLength = new System.Windows.Forms.TextBox();
            this.tbCurrentUsageMultiplier = new System.Windows.Forms.TextBox();
            this.tbCurrentUsageLength = new System.Windows.Forms.TextBox();
            this.externalDeviceRegisterMulitplierLabel = new System.Windows.Forms.Label();
            this.externalDeviceRegisterLengthLabel = new System.Windows.Forms.Label();
            this.tbTotalProductionAddress = new System.Windows.Forms.TextBox();
            this.energyProductionLabel = new System.Windows.Forms.Label();
            this.tbCurrentProductionAddress = new System.Windows.Forms.TextBox();
            this.powerProductionLabel = new System.Windows.Forms.Label();
            this.tbTotalUsageAddress = new System.Windows.Forms.TextBox();
            this.energyUsageLabel = new System.Windows.Forms.Label();
            this.tbCurrentUsageAddress = new System.Windows.Forms.TextBox();
            this.powerUsageLabel = new System.Windows.Forms.Label();
            this.externalDeviceRegisterAddressLabel = new System.Windows.Forms.Label();
            this.cbBrandName = new System.Windows.Forms.ComboBox();
            this.tbRemarks = new System.Windows.Forms.TextBox();
            this.externalDeviceRemarksLabel = new System.Windows.Forms.Label();
            this.tbModelType = new System.Windows.Forms.TextBox();
            this.externalDeviceModelLabel = new System.Windows.Forms.Label();
            this.externalDeviceBrandLabel = new System.Windows.Forms.Label();
            this.energyProductionAddressLabel = new System.Windows.Forms.Label();
            this.powerProductionAddressLabel = new System.Windows.Forms.Label();
            this.energyUsageAddressLabel = new System.Windows.Forms.Label();
            this.externalDeviceLabel = new System.Windows.Forms.Label();
            this.cbMeterTypeDefinition = new System.Windows.Forms.ComboBox();
            this.btLoadFile = new Valnelix.UI.Controls.PWImageControl();
            this.ckHex = new System.Windows.Forms.CheckBox();
            this.powerUsageAddressLabel = new System.Windows.Forms.Label();
            this.pnCurrentUsage = new Valnelix.UI.Controls.PWPanel();
            this.pnTotalUsage = new Valnelix.UI.Controls.PWPanel();
            this.pnCurrentProduction = new Valnelix.UI.Controls.PWPanel();
            this.pnTotalProduction = new Valnelix.UI.Controls.PWPanel();
            this.pnCurrentUsage.SuspendLayout();
            this.pnTotalUsage.SuspendLayout();
            this.pnCurrentProduction.SuspendLayout();
            this.pnTotalProduction.SuspendLayout();
            this.SuspendLayout();
            // 
            // pwRtfBox1
            // 
            this.pwRtfBox1.Dock = System.Windows.Forms.DockStyle.Top;
            this.pwRtfBox1.Location = new System.Drawing.Point(4, 0);
            this.pwRtfBox1.Name = "pwRtfBox1";
            this.pwRtfBox1.Rtf = "{\\rtf1\\ansi\\ansicpg1252\\deff0\\deflang1043{\\fonttbl{\\f0\\fnil\\fcharset0 Microsoft Sans Serif;}}\r\n\\viewkind4\\uc1\\pard\\f0\\fs17\\{rtf:Modbus meter type configurations.\\}\\par\r\n}\r\n";
            this.pwRtfBox1.Size = new System.Drawing.Size(484, 58);
            this.pwRtfBox1.TabIndex = 1;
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
            this.btDelete.TabIndex = 22;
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
            this.btNew.TabIndex = 21;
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
            this.btSave.TabIndex = 23;
            this.btSave.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.btSave.TextTop = 0;
            this.btSave.Title = "{Save}";
            this.btSave.Click += new System.EventHandler(this.btSave_Click);
            // 
            // cbTotalProductionType
            // 
            this.cbTotalProductionType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbTotalProductionType.FormattingEnabled = true;
            this.cbTotalProductionType.Items.AddRange(new object[] {
            "Double",
            "Int16",
            "Int32",
            "Int64",
            "Single",
            "UInt16",
            "UInt32",
            "UInt64"});
            this.cbTotalProductionType.Location = new System.Drawing.Point(238, 0);
            this.cbTotalProductionType.Name = "cbTotalProductionType";
            this.cbTotalProductionType.Size = new System.Drawing.Size(71, 21);
            this.cbTotalProductionType.TabIndex = 20;
            // 
            // cbCurrentProductionType
            // 
            this.cbCurrentProductionType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbCurrentProductionType.FormattingEnabled = true;
            this.cbCurrentProductionType.Items.AddRange(new object[] {
            "Double",
            "Int16",
            "Int32",
            "Int64",
            "Single",
            "UInt16",
            "UInt32",
            "UInt64"});
            this.cbCurrentProductionType.Location = new System.Drawing.Point(238, 0);
            this.cbCurrentProductionType.Name = "cbCurrentProductionType";
            this.cbCurrentProductionType.Size = new System.Drawing.Size(71, 21);
            this.cbCurrentProductionType.TabIndex = 16;
            // 
            // cbTotalUsageType
            // 
            this.cbTotalUsageType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbTotalUsageType.FormattingEnabled = true;
            this.cbTotalUsageType.Items.AddRange(new object[] {
            "Double",
            "Int16",
            "Int32",
            "Int64",
            "Single",
            "UInt16",
            "UInt32",
            "UInt64"});
            this.cbTotalUsageType.Location = new System.Drawing.Point(239, 0);
            this.cbTotalUsageType.Name = "cbTotalUsageType";
            this.cbTotalUsageType.Size = new System.Drawing.Size(71, 21);
            this.cbTotalUsageType.TabIndex = 12;
            // 
            // cbCurrentUsageType
            // 
            this.cbCurrentUsageType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbCurrentUsageType.FormattingEnabled = true;
            this.cbCurrentUsageType.Items.AddRange(new object[] {
            "Double",
            "Int16",
            "Int32",
            "Int64",
            "Single",
            "UInt16",
            "UInt32",
            "UInt64"});
            this.cbCurrentUsageType.Location = new System.Drawing.Point(239, 0);
            this.cbCurrentUsageType.Name = "cbCurrentUsageType";
            this.cbCurrentUsageType.Size = new System.Drawing.Size(71, 21);
            this.cbCurrentUsageType.TabIndex = 8;
            // 
            // externalDeviceRegisterDataTypeLabel
            // 
            this.externalDeviceRegisterDataTypeLabel.AutoSize = true;
            this.externalDeviceRegisterDataTypeLabel.Location = new System.Drawing.Point(397, 102);
            this.externalDeviceRegisterDataTypeLabel.Name = "externalDeviceRegisterDataTypeLabel";
            this.externalDeviceRegisterDataTypeLabel.Size = new System.Drawing.Size(41, 13);
            this.externalDeviceRegisterDataTypeLabel.TabIndex = 118;
            this.externalDeviceRegisterDataTypeLabel.Text = "{Type}";
            // 
            // tbTotalProductionMultiplier
            // 
            this.tbTotalProductionMultiplier.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tbTotalProductionMultiplier.Location = new System.Drawing.Point(194, 1);
            this.tbTotalProductionMultiplier.Name = "tbTotalProductionMultiplier";
            this.tbTotalProductionMultiplier.Size = new System.Drawing.Size(38, 21);
            this.tbTotalProductionMultiplier.TabIndex = 19;
            this.tbTotalProductionMultiplier.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // tbTotalProductionLength
            // 
            this.tbTotalProductionLength.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tbTotalProductionLength.Location = new System.Drawing.Point(168, 1);
            this.tbTotalProductionLength.Name = "tbTotalProductionLength";
            this.tbTotalProductionLength.Size = new System.Drawing.Size(20, 21);
            this.tbTotalProductionLength.TabIndex = 18;
            this.tbTotalProductionLength.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // tbCurrentProductionMultiplier
            // 
            this.tbCurrentProductionMultiplier.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tbCurrentProductionMultiplier.Location = new System.Drawing.Point(194, 1);
            this.tbCurrentProductionMultiplier.Name = "tbCurrentProductionMultiplier";
            this.tbCurrentProductionMultiplier.Size = new System.Drawing.Size(38, 21);
            this.tbCurrentProductionMultiplier.TabIndex = 15;
            this.tbCurrentProductionMultiplier.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // tbCurrentProductionLength
            // 
            this.tbCurrentProductionLength.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tbCurrentProductionLength.Location = new System.Drawing.Point(168, 1);
            this.tbCurrentProductionLength.Name = "tbCurrentProductionLength";
            this.tbCurrentProductionLength.Size = new System.Drawing.Size(20, 21);
            this.tbCurrentProductionLength.TabIndex = 14;
            this.tbCurrentProductionLength.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // tbTotalUsageMultiplier
            // 
            this.tbTotalUsageMultiplier.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tbTotalUsageMultiplier.Location = new System.Drawing.Point(195, 1);
            this.tbTotalUsageMultiplier.Name = "tbTotalUsageMultiplier";
            this.tbTotalUsageMultiplier.Size = new System.Drawing.Size(38, 21);
            this.tbTotalUsageMultiplier.TabIndex = 11;
            this.tbTotalUsageMultiplier.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // tbTotalUsageLength
            // 
            this.tbTotalUsageLength.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tbTotalUsageLength.Location = new System.Drawing.Point(169, 1);
            this.tbTotalUsageLength.Name = "tbTotalUsageLength";
            this.tbTotalUsageLength.Size = new System.Drawing.Size(20, 21);
            this.tbTotalUsageLength.TabIndex = 10;
            this.tbTotalUsageLength.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // tbCurrentUsageMultiplier
            // 
            this.tbCurrentUsageMultiplier.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tbCurrentUsageMultiplier.Location = new System.Drawing.Point(195, 1);
            this.tbCurrentUsageMultiplier.Name = "tbCurrentUsageMultiplier";
            this.tbCurrentUsageMultiplier.Size = new System.Drawing.Size(38, 21);
            this.tbCurrentUsageMultiplier.TabIndex = 7;
            this.tbCurrentUsageMultiplier.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // tbCurrentUsageLength
            // 
            this.tbCurrentUsageLength.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tbCurrentUsageLength.Location = new System.Drawing.Point(169, 1);
            this.tbCurrentUsageLength.Name = "tbCurrentUsageLength";
            this.tbCurrentUsageLength.Size = new System.Drawing.Size(20, 21);
            this.tbCurrentUsageLength.TabIndex = 6;
            this.tbCurrentUsageLength.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // externalDeviceRegisterMulitplierLabel
            // 
            this.externalDeviceRegisterMulitplierLabel.AutoSize = true;
            this.externalDeviceRegisterMulitplierLabel.Location = new System.Drawing.Point(353, 87);
            this.externalDeviceRegisterMulitplierLabel.Name = "externalDeviceRegisterMulitplierLabel";
            this.externalDeviceRegisterMulitplierLabel.Size = new System.Drawing.Size(59, 13);
            this.externalDeviceRegisterMulitplierLabel.TabIndex = 109;
            this.externalDeviceRegisterMulitplierLabel.Text = "{Multiplier}";
            // 
            // externalDeviceRegisterLengthLabel
            // 
            this.externalDeviceRegisterLengthLabel.AutoSize = true;
            this.externalDeviceRegisterLengthLabel.Location = new System.Drawing.Point(327, 103);
            this.externalDeviceRegisterLengthLabel.Name = "externalDeviceRegisterLengthLabel";
            this.externalDeviceRegisterLengthLabel.Size = new System.Drawing.Size(50, 13);
            this.externalDeviceRegisterLengthLabel.TabIndex = 108;
            this.externalDeviceRegisterLengthLabel.Text = "{Length}";
            // 
            // tbTotalProductionAddress
            // 
            this.tbTotalProductionAddress.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tbTotalProductionAddress.Location = new System.Drawing.Point(126, 1);
            this.tbTotalProductionAddress.Margin = new System.Windows.Forms.Padding(0, 3, 3, 3);
            this.tbTotalProductionAddress.Name = "tbTotalProductionAddress";
            this.tbTotalProductionAddress.Size = new System.Drawing.Size(36, 21);
            this.tbTotalProductionAddress.TabIndex = 17;
            this.tbTotalProductionAddress.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // energyProductionLabel
            // 
            this.energyProductionLabel.AutoSize = true;
            this.energyProductionLabel.Location = new System.Drawing.Point(-1, 3);
            this.energyProductionLabel.Name = "energyProductionLabel";
            this.energyProductionLabel.Size = new System.Drawing.Size(95, 13);
            this.energyProductionLabel.TabIndex = 102;
            this.energyProductionLabel.Text = "{Total production}";
            // 
            // tbCurrentProductionAddress
            // 
            this.tbCurrentProductionAddress.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tbCurrentProductionAddress.Location = new System.Drawing.Point(126, 1);
            this.tbCurrentProductionAddress.Margin = new System.Windows.Forms.Padding(0, 3, 3, 3);
            this.tbCurrentProductionAddress.Name = "tbCurrentProductionAddress";
            this.tbCurrentProductionAddress.Size = new System.Drawing.Size(36, 21);
            this.tbCurrentProductionAddress.TabIndex = 13;
            this.tbCurrentProductionAddress.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // powerProductionLabel
            // 
            this.powerProductionLabel.AutoSize = true;
            this.powerProductionLabel.Location = new System.Drawing.Point(-1, 3);
            this.powerProductionLabel.Name = "powerProductionLabel";
            this.powerProductionLabel.Size = new System.Drawing.Size(108, 13);
            this.powerProductionLabel.TabIndex = 100;
            this.powerProductionLabel.Text = "{Current production}";
            // 
            // tbTotalUsageAddress
            // 
            this.tbTotalUsageAddress.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tbTotalUsageAddress.Location = new System.Drawing.Point(127, 1);
            this.tbTotalUsageAddress.Margin = new System.Windows.Forms.Padding(0, 3, 3, 3);
            this.tbTotalUsageAddress.Name = "tbTotalUsageAddress";
            this.tbTotalUsageAddress.Size = new System.Drawing.Size(36, 21);
            this.tbTotalUsageAddress.TabIndex = 9;
            this.tbTotalUsageAddress.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // energyUsageLabel
            // 
            this.energyUsageLabel.AutoSize = true;
            this.energyUsageLabel.Location = new System.Drawing.Point(0, 3);
            this.energyUsageLabel.Name = "energyUsageLabel";
            this.energyUsageLabel.Size = new System.Drawing.Size(73, 13);
            this.energyUsageLabel.TabIndex = 98;
            this.energyUsageLabel.Text = "{Total usage}";
            // 
            // tbCurrentUsageAddress
            // 
            this.tbCurrentUsageAddress.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tbCurrentUsageAddress.Location = new System.Drawing.Point(127, 1);
            this.tbCurrentUsageAddress.Margin = new System.Windows.Forms.Padding(0, 3, 3, 3);
            this.tbCurrentUsageAddress.Name = "tbCurrentUsageAddress";
            this.tbCurrentUsageAddress.Size = new System.Drawing.Size(36, 21);
            this.tbCurrentUsageAddress.TabIndex = 5;
            this.tbCurrentUsageAddress.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // powerUsageLabel
            // 
            this.powerUsageLabel.AutoSize = true;
            this.powerUsageLabel.Location = new System.Drawing.Point(0, 3);
            this.powerUsageLabel.Name = "powerUsageLabel";
            this.powerUsageLabel.Size = new System.Drawing.Size(86, 13);
            this.powerUsageLabel.TabIndex = 96;
            this.powerUsageLabel.Text = "{Current usage}";
            // 
            // externalDeviceRegisterAddressLabel
            // 
            this.externalDeviceRegisterAddressLabel.AutoSize = true;
            this.externalDeviceRegisterAddressLabel.Location = new System.Drawing.Point(270, 87);
            this.externalDeviceRegisterAddressLabel.Name = "externalDeviceRegisterAddressLabel";
            this.externalDeviceRegisterAddressLabel.Size = new System.Drawing.Size(56, 13);
            this.externalDeviceRegisterAddressLabel.TabIndex = 95;
            this.externalDeviceRegisterAddressLabel.Text = "{Address}";
            // 
            // cbBrandName
            // 
            this.cbBrandName.FormattingEnabled = true;
            this.cbBrandName.Location = new System.Drawing.Point(7, 103);
            this.cbBrandName.Name = "cbBrandName";
            this.cbBrandName.Size = new System.Drawing.Size(141, 21);
            this.cbBrandName.TabIndex = 2;
            this.cbBrandName.SelectedIndexChanged += new System.EventHandler(this.tbModelType_TextChanged);
            this.cbBrandName.TextChanged += new System.EventHandler(this.tbModelType_TextChanged);
            // 
            // tbRemarks
            // 
            this.tbRemarks.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tbRemarks.Location = new System.Drawing.Point(7, 193);
            this.tbRemarks.Multiline = true;
            this.tbRemarks.Name = "tbRemarks";
            this.tbRemarks.Size = new System.Drawing.Size(141, 62);
            this.tbRemarks.TabIndex = 4;
            // 
            // externalDeviceRemarksLabel
            // 
            this.externalDeviceRemarksLabel.AutoSize = true;
            this.externalDeviceRemarksLabel.Location = new System.Drawing.Point(1, 177);
            this.externalDeviceRemarksLabel.Name = "externalDeviceRemarksLabel";
            this.externalDeviceRemarksLabel.Size = new System.Drawing.Size(58, 13);
            this.externalDeviceRemarksLabel.TabIndex = 65;
            this.externalDeviceRemarksLabel.Text = "{Remarks}";
            // 
            // tbModelType
            // 
            this.tbModelType.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tbModelType.Location = new System.Drawing.Point(7, 148);
            this.tbModelType.Name = "tbModelType";
            this.tbModelType.Size = new System.Drawing.Size(141, 21);
            this.tbModelType.TabIndex = 3;
            this.tbModelType.TextChanged += new System.EventHandler(this.tbModelType_TextChanged);
            // 
            // externalDeviceModelLabel
            // 
            this.externalDeviceModelLabel.AutoSize = true;
            this.externalDeviceModelLabel.Location = new System.Drawing.Point(1, 132);
            this.externalDeviceModelLabel.Name = "externalDeviceModelLabel";
            this.externalDeviceModelLabel.Size = new System.Drawing.Size(79, 13);
            this.externalDeviceModelLabel.TabIndex = 63;
            this.externalDeviceModelLabel.Text = "{Model / Type}";
            // 
            // externalDeviceBrandLabel
            // 
            this.externalDeviceBrandLabel.AutoSize = true;
            this.externalDeviceBrandLabel.Location = new System.Drawing.Point(1, 87);
            this.externalDeviceBrandLabel.Name = "externalDeviceBrandLabel";
            this.externalDeviceBrandLabel.Size = new System.Drawing.Size(45, 13);
            this.externalDeviceBrandLabel.TabIndex = 61;
            this.externalDeviceBrandLabel.Text = "{Brand}";
            // 
            // energyProductionAddressLabel
            // 
            this.energyProductionAddressLabel.AutoSize = true;
            this.energyProductionAddressLabel.Location = new System.Drawing.Point(106, 3);
            this.energyProductionAddressLabel.Margin = new System.Windows.Forms.Padding(3, 0, 0, 0);
            this.energyProductionAddressLabel.Name = "energyProductionAddressLabel";
            this.energyProductionAddressLabel.Size = new System.Drawing.Size(19, 13);
            this.energyProductionAddressLabel.TabIndex = 107;
            this.energyProductionAddressLabel.Text = "0x";
            // 
            // powerProductionAddressLabel
            // 
            this.powerProductionAddressLabel.AutoSize = true;
            this.powerProductionAddressLabel.Location = new System.Drawing.Point(106, 3);
            this.powerProductionAddressLabel.Margin = new System.Windows.Forms.Padding(3, 0, 0, 0);
            this.powerProductionAddressLabel.Name = "powerProductionAddressLabel";
            this.powerProductionAddressLabel.Size = new System.Drawing.Size(19, 13);
            this.powerProductionAddressLabel.TabIndex = 106;
            this.powerProductionAddressLabel.Text = "0x";
            // 
            // energyUsageAddressLabel
            // 
            this.energyUsageAddressLabel.AutoSize = true;
            this.energyUsageAddressLabel.Location = new System.Drawing.Point(107, 3);
            this.energyUsageAddressLabel.Margin = new System.Windows.Forms.Padding(3, 0, 0, 0);
            this.energyUsageAddressLabel.Name = "energyUsageAddressLabel";
            this.energyUsageAddressLabel.Size = new System.Drawing.Size(19, 13);
            this.energyUsageAddressLabel.TabIndex = 105;
            this.energyUsageAddressLabel.Text = "0x";
            // 
            // externalDeviceLabel
            // 
            this.externalDeviceLabel.AutoSize = true;
            this.externalDeviceLabel.Location = new System.Drawing.Point(1, 65);
            this.externalDeviceLabel.Name = "externalDeviceLabel";
            this.externalDeviceLabel.Size = new System.Drawing.Size(111, 13);
            this.externalDeviceLabel.TabIndex = 71;
            this.externalDeviceLabel.Text = "{Meter type settings}";
            // 
            // cbMeterTypeDefinition
            // 
            this.cbMeterTypeDefinition.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cbMeterTypeDefinition.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbMeterTypeDefinition.FormattingEnabled = true;
            this.cbMeterTypeDefinition.Location = new System.Drawing.Point(164, 62);
            this.cbMeterTypeDefinition.Name = "cbMeterTypeDefinition";
            this.cbMeterTypeDefinition.Size = new System.Drawing.Size(202, 21);
            this.cbMeterTypeDefinition.TabIndex = 0;
            this.cbMeterTypeDefinition.SelectedIndexChanged += new System.EventHandler(this.cbMeterTypeDefinition_SelectedIndexChanged);
            // 
            // btLoadFile
            // 
            this.btLoadFile.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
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
            // ckHex
            // 
            this.ckHex.AutoSize = true;
            this.ckHex.Checked = true;
            this.ckHex.CheckState = System.Windows.Forms.CheckState.Checked;
            this.ckHex.Location = new System.Drawing.Point(271, 222);
            this.ckHex.Name = "ckHex";
            this.ckHex.Size = new System.Drawing.Size(139, 17);
            this.ckHex.TabIndex = 119;
            this.ckHex.Text = "{Hexadecimal notation}";
            this.ckHex.UseVisualStyleBackColor = true;
            this.ckHex.CheckedChanged += new System.EventHandler(this.ckHex_CheckedChanged);
            // 
            // powerUsageAddressLabel
            // 
            this.powerUsageAddressLabel.AutoSize = true;
            this.powerUsageAddressLabel.Location = new System.Drawing.Point(107, 3);
            this.powerUsageAddressLabel.Margin = new System.Windows.Forms.Padding(3, 0, 0, 0);
            this.powerUsageAddressLabel.Name = "powerUsageAddressLabel";
            this.powerUsageAddressLabel.Size = new System.Drawing.Size(19, 13);
            this.powerUsageAddressLabel.TabIndex = 104;
            this.powerUsageAddressLabel.Text = "0x";
            // 
            // pnCurrentUsage
            // 
            this.pnCurrentUsage.Controls.Add(this.cbCurrentUsageType);
            this.pnCurrentUsage.Controls.Add(this.powerUsageAddressLabel);
            this.pnCurrentUsage.Controls.Add(this.tbCurrentUsageAddress);
            this.pnCurrentUsage.Controls.Add(this.powerUsageLabel);
            this.pnCurrentUsage.Controls.Add(this.tbCurrentUsageLength);
            this.pnCurrentUsage.Controls.Add(this.tbCurrentUsageMultiplier);
            this.pnCurrentUsage.Location = new System.Drawing.Point(161, 120);
            this.pnCurrentUsage.Name = "pnCurrentUsage";
            this.pnCurrentUsage.Size = new System.Drawing.Size(326, 23);
            this.pnCurrentUsage.TabIndex = 120;
            // 
            // pnTotalUsage
            // 
            this.pnTotalUsage.Controls.Add(this.cbTotalUsageType);
            this.pnTotalUsage.Controls.Add(this.energyUsageAddressLabel);
            this.pnTotalUsage.Controls.Add(this.tbTotalUsageAddress);
            this.pnTotalUsage.Controls.Add(this.energyUsageLabel);
            this.pnTotalUsage.Controls.Add(this.tbTotalUsageLength);
            this.pnTotalUsage.Controls.Add(this.tbTotalUsageMultiplier);
            this.pnTotalUsage.Location = new System.Drawing.Point(161, 147);
            this.pnTotalUsage.Name = "pnTotalUsage";
            this.pnTotalUsage.Size = new System.Drawing.Size(325, 22);
            this.pnTotalUsage.TabIndex = 121;
            // 
            // pnCurrentProduction
            // 
            this.pnCurrentProduction.Controls.Add(this.cbCurrentProductionType);
            this.pnCurrentProduction.Controls.Add(this.powerProductionAddressLabel);
            this.pnCurrentProduction.Controls.Add(this.powerProductionLabel);
            this.pnCurrentProduction.Controls.Add(this.tbCurrentProductionAddress);
            this.pnCurrentProduction.Controls.Add(this.tbCurrentProductionLength);
            this.pnCurrentProduction.Controls.Add(this.tbCurrentProductionMultiplier);
            this.pnCurrentProduction.Location = new System.Drawing.Point(162, 173);
            this.pnCurrentProduction.Name = "pnCurrentProduction";
            this.pnCurrentProduction.Size = new System.Drawing.Size(325, 22);
            this.pnCurrentProduction.TabIndex = 123;
            // 
            // pnTotalProduction
            // 
            this.pnTotalProduction.Controls.Add(this.cbTotalProductionType);
            this.pnTotalProduction.Controls.Add(this.energyProductionAddressLabel);
            this.pnTotalProduction.Controls.Add(this.energyProductionLabel);
            this.pnTotalProduction.Controls.Add(this.tbTotalProductionAddress);
            this.pnTotalProduction.Controls.Add(this.tbTotalProductionLength);
            this.pnTotalProduction.Controls.Add(this.tbTotalProductionMultiplier);
            this.pnTotalProduction.Location = new System.Drawing.Point(162, 199);
            this.pnTotalProduction.Name = "pnTotalProduction";
            this.pnTotalProduction.Size = new System.Drawing.Size(325, 22);
            this.pnTotalProduction.TabIndex = 123;
            // 
            // ModbusMeterTypePage
            // 
            this.Controls.Add(this.pnTotalProduction);
            this.Controls.Add(this.pnCurrentProduction);
            this.Controls.Add(this.pnTotalUsage);
            this.Controls.Add(this.pnCurrentUsage);
            this.Controls.Add(this.ckHex);
            this.Controls.Add(this.btDelete);
            this.Controls.Add(this.btLoadFile);
            this.Controls.Add(this.btNew);
            this.Controls.Add(this.btSave);
            this.Controls.Add(this.externalDeviceLabel);
            this.Controls.Add(this.cbMeterTypeDefinition);
            this.Controls.Add(this.pwRtfBox1);
            this.Controls.Add(this.externalDeviceRegisterDataTypeLabel);
            this.Controls.Add(this.externalDeviceBrandLabel);
            this.Controls.Add(this.externalDeviceModelLabel);
            this.Controls.Add(this.tbModelType);
            this.Controls.Add(this.externalDeviceRemarksLabel);
            this.Controls.Add(this.tbRemarks);
            this.Controls.Add(this.cbBrandName);
            this.Controls.Add(this.externalDeviceRegisterMulitplierLabel);
            this.Controls.Add(this.externalDeviceRegisterAddressLabel);
            this.Controls.Add(this.externalDeviceRegisterLengthLabel);
            this.Name = "ModbusMeterTypePage";
            this.OnShow += new Valnelix.UI.Wizard.Controls.PWWizardPage.PageHandledEventHandler(this.ModbusMeterTypePage_OnShow);
            this.pnCurrentUsage.ResumeLayout(false);
            this.pnCurrentUsage.PerformLayout();
            this.pnTotalUsage.ResumeLayout(false);
            this.pnTotalUsage.PerformLayout();
            this.pnCurrentProduction.ResumeLayout(false);
            this.pnCurrentProduction.PerformLayout();
            this.pnTotalProduction.ResumeLayout(false);
            this.pnTotalProduction.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        #region Constructed
        /// <summary>
        /// Initializes a new instance of the <see cref="ModbusMeterTypePage"/> class.
        /// </summary>
        public ModbusMeterTypePage()
        {
            // Only the controls and event wiring are set up here. Definitions are loaded later,
            // when OnShow fires.
            InitializeComponent();
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Handles the OnShow event of the ModbusMeterTypePage control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="Valnelix.UI.Wizard.Controls.PageHandledEventArgs"/> instance containing the event data.</param>
        private void ModbusMeterTypePage_OnShow(object sender, PageHandledEventArgs e)
        {
            // OnShow can fire while the page is hidden, so work is done only when it is visible.
            if (Visible)
            {
                // On this page only Next and Back are offered.
                Wizard.EnabledNavigationButtons = Valnelix.UI.Wizard.Forms.WizardForm.NavigationButtons.Next | Valnelix.UI.Wizard.Forms.WizardForm.NavigationButtons.Back;
                // The list must be built before ShowSetting, which searches its items.
                BuildList();
                // CurrentMeterSetting may be null. In that case ShowSetting selects the first list
                // entry.
                ShowSetting(CurrentMeterSetting);
            }
        }

        /// <summary>
        /// Handles the SelectedIndexChanged event of the cbMeterTypeDefinition control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void cbMeterTypeDefinition_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The list can hold the "<New>" placeholder string inserted by btNew_Click. Only real
            // ModBusSettings items load fields, and the placeholder never enables Delete.
            if (cbMeterTypeDefinition.SelectedIndex >= 0 && !(cbMeterTypeDefinition.SelectedItem is string))
            {
                // The string check above means this cast only sees non-string items. UpdateFields
                // copies the item into the controls.
                UpdateFields(cbMeterTypeDefinition.SelectedItem as ModBusSettings);
                // UpdateFields has just made the selected item CurrentMeterSetting, so this reads
                // the new selection's ReadOnly flag.
                btDelete.Enabled = !CurrentMeterSetting.ReadOnly;
            }
            else
            {
                // With no selection or the placeholder selected, the fields are left as they are
                // and only Delete is turned off.
                btDelete.Enabled = false;
            }

        }

        /// <summary>
        /// Handles the Click event of the btDeleteTypeDefinition control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void btDeleteTypeDefinition_Click(object sender, EventArgs e)
        {
            // With nothing loaded there is nothing to remove.
            if (CurrentMeterSetting == null)
                return;

            // The index is saved first because removing the selected item changes SelectedIndex.
            int index = cbMeterTypeDefinition.SelectedIndex;

            // The entry is removed from the settings document first, then from the list.
            Valnelix.ExternalDevices.Helpers.WizardUtils.RemoveModBusSettingElement(CurrentMeterSetting, MeterSettingsXmlDoc);
            // Only the list item is removed here. The document entry was removed on the line
            // above.
            cbMeterTypeDefinition.Items.Remove(cbMeterTypeDefinition.SelectedItem);

            // This resets CurrentMeterSetting to a blank setting. If items remain, UpdateFields
            // first selects index 0. For example, deleting index 1 of three items leaves two, and
            // index 1, the former third item, is selected next. Deleting index 2 of three selects
            // index 1.
            UpdateFields(null);
            // Keeps the selection at the same position so the next item takes the deleted one's
            // place. If the last item was removed, the previous one is chosen. If the list is now
            // empty, Count - 1 is -1, which clears the selection.
            cbMeterTypeDefinition.SelectedIndex = index < cbMeterTypeDefinition.Items.Count ? index : cbMeterTypeDefinition.Items.Count - 1;
        }

        /// <summary>
        /// Handles the Click event of the btSave control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void btSave_Click(object sender, EventArgs e)
        {
            // SaveFields returns false for a null setting, an empty brand or model after
            // filtering, or any group that fails to parse. In each case the page stays as it is.
            if (SaveFields(CurrentMeterSetting))
            {
                // The comparison is exact, so Shift held together with Ctrl or Alt takes the
                // plain-save path.
                if (Control.ModifierKeys == Keys.Shift)
                {
                    // Shift+Save keeps the page open. Removing and reinserting the item at the
                    // same index makes the combo box show the Name the save may have changed.
                    int index = cbMeterTypeDefinition.SelectedIndex;
                    // Removing CurrentMeterSetting and inserting it again at the saved index keeps
                    // its position in the list.
                    cbMeterTypeDefinition.Items.Remove(CurrentMeterSetting);
                    cbMeterTypeDefinition.Items.Insert(index, CurrentMeterSetting);
                    cbMeterTypeDefinition.SelectedItem = CurrentMeterSetting;
                }
                else
                {
                    // A plain save returns to the previous wizard page.
                    Wizard.GoBack();
                }
            }
        }

        /// <summary>
        /// Handles the Click event of the btLoadFile control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void btLoadFile_Click(object sender, EventArgs e)
        {
            // Picks an XML file of meter type definitions to merge into the settings document.
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.DefaultExt = ".xml";
            // The filter string is made of description|pattern pairs: XML files, then all files.
            dlg.Filter = "*.xml|*.xml|*.*|*.*";
            dlg.CheckFileExists = true;
            dlg.FilterIndex = 0;

            // Cancelling leaves the document and the list untouched.
            if (dlg.ShowDialog() != DialogResult.OK)
                return;

            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, the file is loaded without fetching external DTDs or entities.
            xmlDoc.XmlResolver = null;
            try
            {
                // A file that is not well-formed XML throws XmlException. The parser's message is
                // shown and the import stops before anything is merged.
                xmlDoc.Load(dlg.FileName);
            }
            catch (XmlException ex)
            {
                PWMessageBox.Show(this, _F("Error:\n{0}", ex.Message), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // These counts exist only for the summary message at the end.
            int imported = 0, overwriten = 0;

            // The definitions are read from the loaded file, not from MeterSettingsXmlDoc. Null
            // entries in the result are skipped below.
            ModBusSettings[] settings = Valnelix.ExternalDevices.Helpers.WizardUtils.GetModBusSettings(xmlDoc);
            foreach (ModBusSettings setting in settings)
            {
                // Null entries are skipped and counted in neither total.
                if (setting == null)
                    continue;
                
                // The count must be taken before SetModBusSettingElement, because after the write
                // the Guid would always be found. An import whose Guid already exists replaces
                // that entry.
                if (Valnelix.ExternalDevices.Helpers.WizardUtils.GetModBusSettingByGUId(MeterSettingsXmlDoc, setting.Guid) != null)
                    overwriten++;
                else
                    imported++;

                // An imported definition is written as it is. The brand and model filtering and
                // the name uniqueness checks of SaveFields do not apply here.
                Valnelix.ExternalDevices.Helpers.WizardUtils.SetModBusSettingElement(setting, MeterSettingsXmlDoc);
            }

            // The rebuild brings imported definitions into the list. Their brands are added to the
            // brand combo, which BuildList never clears.
            BuildList();
            ShowSetting(CurrentMeterSetting);
            // After a rebuild the first entry is always selected, whatever ShowSetting picked.
            cbMeterTypeDefinition.SelectedIndex = 0;
            // For example, a file with three definitions, one of whose Guid already existed,
            // reports 2 added and 1 replaced.
            PWMessageBox.Show(this, _F("{0} Types were added.\n{1} Types where replaced.", imported, overwriten), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }


        #endregion

        #region Functions
        /// <summary>
        /// Saves the current fields to a modbussetting
        /// </summary>
        /// <param name="setting">The setting.</param>
        private bool SaveFields(ModBusSettings setting)
        {
            // A null setting fails silently, with no message.
            if (setting == null)
                return false;

            // Brand keeps only letters, digits and _ , . - and Model also keeps ; and :. For
            // example, "Ab c!" becomes "Abc". Text that is reduced to nothing fails the checks
            // below.
            setting.Brand = Regex.Replace(cbBrandName.Text, @"[^a-zA-Z0-9_\,\.\-]", "");
            setting.Model = Regex.Replace(tbModelType.Text, @"[^a-zA-Z0-9_\.\,\;\:\-]", "");
           

            // The check runs on the filtered text. For example, a brand of "!!!" filters to "" and
            // is rejected here.
            if (string.IsNullOrEmpty(setting.Brand))
            {
                PWMessageBox.Show(this, _F("{'{0}' is invalid or empty.}", _T("{Brand}")), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            // The same check applies to the model after its own filter.
            if (string.IsNullOrEmpty(setting.Model))
            {
                PWMessageBox.Show(this, _F("{'{0}' is invalid or empty.}", _T("{Model / Type}")), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            // The display name is Brand-Model, e.g. Brand "Abc" and Model "M10" give "Abc-M10".
            setting.Name = string.Format("{0}-{1}", setting.Brand, setting.Model);
            // Only a setting not yet in the document (no Guid, or a Guid not found) gets a unique
            // name. Suffixes _2, _3, … are added to the model until the name is free. For example,
            // if "Abc-M10" and "Abc-M10_2" exist, Model becomes "M10_3" and Name "Abc-M10_3". If
            // there is no clash, model keeps the original value.
            if (string.IsNullOrEmpty(setting.Guid) || Valnelix.ExternalDevices.Helpers.WizardUtils.GetModBusSettingByGUId(MeterSettingsXmlDoc, setting.Guid) == null)
            {
                // Holds the last candidate model so that it can be written back after the loop.
                string model = setting.Model;
                // Suffixes start at _2, so the unsuffixed name counts as the first.
                int index = 2;
                // Every candidate is built from setting.Model, which the loop leaves unchanged.
                // Suffixes therefore replace each other and do not pile up: the loop tries M10_2,
                // then M10_3, never M10_2_3.
                while (Valnelix.ExternalDevices.Helpers.WizardUtils.GetModBusSettingByName(MeterSettingsXmlDoc, setting.Name) != null)
                    setting.Name = string.Format("{0}-{1}", setting.Brand, model = string.Format("{0}_{1}", setting.Model, index++));

                // le nouveau nom device doive être unique
                setting.Model = model ;
            }

            // Brand, Model and Name are already written to the setting object at this point, even
            // when a later group check returns false.
            setting.Remarks = tbRemarks.Text;

            // The flag is read once so that all four address fields use the same base.
            bool hexa = ckHex.Checked;

            // An empty address skips the whole group, so the setting keeps whatever that group
            // held before. Once an address is given, length, multiplier and type must all parse.
            if (!string.IsNullOrEmpty(tbCurrentUsageAddress.Text))
                try
                {
                    // In hex mode the address is bare hex digits without a prefix; the "0x" label
                    // supplies it visually. For example, "1A" gives 26. A value above FFFF (65535)
                    // overflows ushort and is reported through the catch. Length is always
                    // decimal. The multiplier is parsed with the current culture. The type name
                    // becomes e.g. "System.UInt32".
                    setting.SetPowerUsage(ushort.Parse(tbCurrentUsageAddress.Text, hexa ? System.Globalization.NumberStyles.AllowHexSpecifier : System.Globalization.NumberStyles.Integer),
                    ushort.Parse(tbCurrentUsageLength.Text, System.Globalization.NumberStyles.Integer),
                    double.Parse(tbCurrentUsageMultiplier.Text, System.Globalization.NumberStyles.Number),
                    Conversion.GetType("System." + cbCurrentUsageType.SelectedItem.ToString()));
                }
                catch (Exception ex)
                {
                    // The message names the failing group, e.g. "Current usage: Input string was
                    // not in a correct format." Groups processed before this one have already been
                    // set on the object.
                    PWMessageBox.Show(this, _F("Error:\n{0}", string.Format("{0}: {1}", _T("{Current usage}"), ex.Message)), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

            // The next three groups repeat the current usage pattern with their own controls and
            // Set method. A failure in any of them returns before the later groups are read.
            if (!string.IsNullOrEmpty(tbTotalUsageAddress.Text))
                try
                {
                    setting.SetEnergyUsage(ushort.Parse(tbTotalUsageAddress.Text, hexa ? System.Globalization.NumberStyles.AllowHexSpecifier : System.Globalization.NumberStyles.Integer),
                    ushort.Parse(tbTotalUsageLength.Text, System.Globalization.NumberStyles.Integer),
                    double.Parse(tbTotalUsageMultiplier.Text, System.Globalization.NumberStyles.Number),
                    Conversion.GetType("System." + cbTotalUsageType.SelectedItem.ToString()));
                }
                catch (Exception ex)
                {
                    PWMessageBox.Show(this, _F("Error:\n{0}", string.Format("{0}: {1}", _T("{Total usage}"), ex.Message)), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

            if (!string.IsNullOrEmpty(tbCurrentProductionAddress.Text))
                try
                {
                    setting.SetPowerProduction(ushort.Parse(tbCurrentProductionAddress.Text, hexa ? System.Globalization.NumberStyles.AllowHexSpecifier : System.Globalization.NumberStyles.Integer),
                    ushort.Parse(tbCurrentProductionLength.Text, System.Globalization.NumberStyles.Integer),
                    double.Parse(tbCurrentProductionMultiplier.Text, System.Globalization.NumberStyles.Number),
                    Conversion.GetType("System." + cbCurrentProductionType.SelectedItem.ToString()));
                }
                catch (Exception ex)
                {
                    PWMessageBox.Show(this, _F("Error:\n{0}", string.Format("{0}: {1}", _T("{Current production}"), ex.Message)), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

            if (!string.IsNullOrEmpty(tbTotalProductionAddress.Text))
                try
                {
                    setting.SetEnergyProduction(ushort.Parse(tbTotalProductionAddress.Text, hexa ? System.Globalization.NumberStyles.AllowHexSpecifier : System.Globalization.NumberStyles.Integer),
                    ushort.Parse(tbTotalProductionLength.Text, System.Globalization.NumberStyles.Integer),
                    double.Parse(tbTotalProductionMultiplier.Text, System.Globalization.NumberStyles.Number),
                    Conversion.GetType("System." + cbTotalProductionType.SelectedItem.ToString()));
                }
                catch (Exception ex)
                {
                    PWMessageBox.Show(this, _F("Error:\n{0}", string.Format("{0}: {1}", _T("{Total production}"), ex.Message)), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
            
            // The document is written only after every group has parsed. Any earlier failure
            // returns without touching it.
            Valnelix.ExternalDevices.Helpers.WizardUtils.SetModBusSettingElement(setting, MeterSettingsXmlDoc);

            // The meter being configured is linked to this type by both Name and Guid.
            CurrentMeter.Model = setting.Name;
            CurrentMeter.ModelGuid = setting.Guid;

            // True lets btSave_Click either refresh the list entry or go back a page.
            return true;
        }

        /// <summary>
        /// Builds the list of metersettings.
        /// </summary>
        private void BuildList()
        {
            // Only the definition list is cleared. Brands from earlier builds stay in cbBrandName.
            cbMeterTypeDefinition.Items.Clear();
            // Settings are shown by their Name property. The placeholder string shows as itself.
            cbMeterTypeDefinition.DisplayMember = "Name";
            foreach (ModBusSettings setting in Valnelix.ExternalDevices.Helpers.WizardUtils.GetModBusSettings(MeterSettingsXmlDoc))
            {                
                if (setting != null)
                {                    
                    cbMeterTypeDefinition.Items.Add(setting);
                    // Contains compares brand strings exactly, so "Abc" and "abc" each get their
                    // own entry.
                    if (!cbBrandName.Items.Contains(setting.Brand))
                        cbBrandName.Items.Add(setting.Brand);
                }
            }

            // An empty document still leaves one entry, the "<New>" placeholder, so later code
            // that selects index 0 has an item. ModifierKeys is read live inside btNew_Click.
            if (cbMeterTypeDefinition.Items.Count == 0)
                btNew_Click(null, null);

            
        }

        /// <summary>
        /// Updates the fields.
        /// </summary>
        /// <param name="setting">The setting.</param>
        private void UpdateFields(ModBusSettings setting)
        {
            // A null argument means show a blank definition.
            if (setting == null)
            {
                // Setting SelectedIndex can raise SelectedIndexChanged, which runs UpdateFields
                // for that item first. The blank setting assigned below then replaces it as
                // CurrentMeterSetting.
                setting = new ModBusSettings("");                
                // Guarded because setting SelectedIndex to 0 on an empty list would throw.
                if (cbMeterTypeDefinition.Items.Count > 0)
                    cbMeterTypeDefinition.SelectedIndex = 0;
            }
            // From here on, this object is the one that Save, Delete, Shift+New and the hex toggle
            // work on.
            CurrentMeterSetting = setting;

            cbBrandName.SelectedItem = setting.Brand;
            tbModelType.Text = setting.Model;
            tbRemarks.Text = setting.Remarks;

            // A ReadOnly definition is locked: brand disabled, model and remarks read-only, all
            // register panels disabled, and Save and Delete disabled.
            cbBrandName.Enabled = !setting.ReadOnly;
            tbModelType.ReadOnly = setting.ReadOnly;
            tbRemarks.ReadOnly = setting.ReadOnly;

            // The flag is read at display time, so ckHex_CheckedChanged re-running this method
            // redraws the addresses in the new base.
            bool hexa = ckHex.Checked;
            // A null data type marks the group as unset. Its address then stays empty, so
            // SaveFields skips the group on the next save.
            if (setting.PowerUsageDataType != null)
            {
                // Hex is shown zero-padded to four digits: 26 gives "001A", and in decimal it
                // gives "26".
                tbCurrentUsageAddress.Text = setting.PowerUsageRegister.ToString(hexa ? "X4" : "D");
                // Length is always shown in decimal, matching how SaveFields parses it.
                tbCurrentUsageLength.Text = setting.PowerUsageLength.ToString("D");
                // One decimal is always shown and up to six are kept: 1 gives "1.0", 0.001 gives
                // "0.001".
                tbCurrentUsageMultiplier.Text = setting.PowerUsageMultiplier.ToString("0.0#####");
                // "System." is stripped so the text matches the short names in the type combo
                // boxes.
                cbCurrentUsageType.SelectedItem = setting.PowerUsageDataType.ToString().Replace("System.", "");

            }
            else
            {
                tbCurrentUsageAddress.Text = "";
                tbCurrentUsageLength.Text = "";
                // Usage groups default to a multiplier of 1.0, while production groups below are
                // left blank.
                tbCurrentUsageMultiplier.Text = (1.00d).ToString("0.0#####");
                // Index 0 is "Double", the first entry in each type combo box.
                cbCurrentUsageType.SelectedIndex = 0;
            }
            // The panel lock follows ReadOnly whether or not the group is set.
            pnCurrentUsage.Enabled = !setting.ReadOnly;

            // Total usage follows the same rules as current usage, including the 1.0 default
            // multiplier when unset.
            if (setting.EnergyUsageDataType != null)
            {
                tbTotalUsageAddress.Text = setting.EnergyUsageRegister.ToString(hexa ? "X4" : "D");
                tbTotalUsageLength.Text = setting.EnergyUsageLength.ToString("D");
                tbTotalUsageMultiplier.Text = setting.EnergyUsageMultiplier.ToString("0.0#####");
                cbTotalUsageType.SelectedItem = setting.EnergyUsageDataType.ToString().Replace("System.", "");
            }
            else
            {
                tbTotalUsageAddress.Text = "";
                tbTotalUsageLength.Text = "";
                tbTotalUsageMultiplier.Text = (1.00d).ToString("0.0#####");
                cbTotalUsageType.SelectedIndex = 0;
            }
            pnTotalUsage.Enabled = !setting.ReadOnly;

            // Production groups show values the same way. When unset, their multiplier box is left
            // empty.
            if (setting.PowerProductionDataType != null)
            {
                tbCurrentProductionAddress.Text = setting.PowerProductionRegister.ToString(hexa ? "X4" : "D");
                tbCurrentProductionLength.Text = setting.PowerProductionLength.ToString("D");
                tbCurrentProductionMultiplier.Text = setting.PowerProductionMultiplier.ToString("0.0#####");
                cbCurrentProductionType.SelectedItem = setting.PowerProductionDataType.ToString().Replace("System.", "");
            }
            else
            {
                tbCurrentProductionAddress.Text = "";
                tbCurrentProductionLength.Text = "";
                // If an address is later typed into this group, a multiplier must also be entered,
                // or double.Parse fails in SaveFields and the save is refused.
                tbCurrentProductionMultiplier.Text = "";
                cbCurrentProductionType.SelectedIndex = 0;
            }
            pnCurrentProduction.Enabled = !setting.ReadOnly;

            if (setting.EnergyProductionDataType != null)
            {
                tbTotalProductionAddress.Text = setting.EnergyProductionRegister.ToString(hexa ? "X4" : "D");
                tbTotalProductionLength.Text = setting.EnergyProductionLength.ToString("D");
                tbTotalProductionMultiplier.Text = setting.EnergyProductionMultiplier.ToString("0.0#####");
                cbTotalProductionType.SelectedItem = setting.EnergyProductionDataType.ToString().Replace("System.", "");
            }
            else
            {
                tbTotalProductionAddress.Text = "";
                tbTotalProductionLength.Text = "";
                tbTotalProductionMultiplier.Text = "";
                cbTotalProductionType.SelectedIndex = 0;
            }
            pnTotalProduction.Enabled = !setting.ReadOnly;

            // cbMeterTypeDefinition_SelectedIndexChanged sets btDelete again after this method
            // returns, using the same ReadOnly flag.
            btSave.Enabled = !setting.ReadOnly;
            btDelete.Enabled = !setting.ReadOnly;

        }

        /// <summary>
        /// Shows the setting.
        /// </summary>
        /// <param name="setting">The setting.</param>
        internal void ShowSetting(ModBusSettings setting)
        {
            // This path is taken when no definition is chosen yet, e.g. on the first show of the
            // page.
            if (setting == null)
            {
                // BuildList guarantees at least one entry. If that entry is the placeholder
                // string, the cast yields null and a blank setting is shown.
                cbMeterTypeDefinition.SelectedIndex = 0;
                // Selecting index 0 can already raise SelectedIndexChanged. This explicit call
                // loads the first entry, or a blank setting, even when it does not.
                UpdateFields(cbMeterTypeDefinition.SelectedItem as ModBusSettings);
            }
            else
            {
                // Names match ignoring spaces, hyphens and case, so "Abc - M10" matches "abcm10".
                // A Guid match also counts. If nothing matches, the selection is left as it was.
                string tmp1 = setting.Name.Replace(" ", "").Replace("-", "").ToLower();
                // The loop stops at the first match in list order. Placeholder strings are skipped
                // by the cast below.
                foreach (object obj in cbMeterTypeDefinition.Items)
                {
                    ModBusSettings itemSetting = obj as ModBusSettings;
                    if (itemSetting != null)
                    {
                        string tmp2 = itemSetting.Name.Replace(" ", "").Replace("-", "").ToLower();
                        // Guids are compared as strings, so two null Guids also count as a match.
                        if (itemSetting.Guid == setting.Guid || tmp2 == tmp1)
                        {
                            // A changed selection raises SelectedIndexChanged, which loads the
                            // item into the fields. This branch never calls UpdateFields itself.
                            cbMeterTypeDefinition.SelectedItem = itemSetting;
                            // This only changes the local parameter; the caller's reference is
                            // unchanged.
                            setting = itemSetting;
                            break;
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Handles the Click event of the btNew control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void btNew_Click(object sender, EventArgs e)
        {
            // Shift+New copies the current definition. It finds the lowest n for which Name_n is
            // not in the document, appends _n to the model text, and saves the fields into a fresh
            // setting with no Guid. SaveFields may add a further suffix if the resulting name
            // still clashes.
            if (Control.ModifierKeys == Keys.Shift)
            {
                // The index is incremented before it is used, so the first suffix tried is _1. For
                // example, if "Abc-M10_1" exists, the index becomes 2 and the model text "M10"
                // becomes "M10_2".
                int index = 0;
                string name;
                do
                {
                    index++;
                    // The candidate is built from the current Name, which may hold an unsaved
                    // preview from tbModelType_TextChanged.
                    name = string.Format("{0}_{1}", CurrentMeterSetting.Name, index);
                }
                while (Valnelix.ExternalDevices.Helpers.WizardUtils.GetModBusSettingByName(MeterSettingsXmlDoc, name) != null);

                // The suffix is appended to the text box, not to setting.Model. The copy therefore
                // takes every field as currently edited, including the brand and register groups.
                tbModelType.Text = string.Format("{0}_{1}", tbModelType.Text, index);

                // A new ModBusSettings has no Guid, so SaveFields treats it as new and stores it
                // as a separate entry.
                CurrentMeterSetting = new ModBusSettings("");
                SaveFields(CurrentMeterSetting);

                // The copy goes to the top of the list. Selecting it raises SelectedIndexChanged,
                // which loads it into the fields.
                cbMeterTypeDefinition.Items.Insert(0, CurrentMeterSetting);
                cbMeterTypeDefinition.SelectedIndex = 0;
            }
            else
            {
                // The placeholder is a plain string. It is replaced by the live name preview and
                // is never saved as an item.
                cbMeterTypeDefinition.Items.Insert(0, _T("{<New>}"));
                // Selecting the placeholder disables Delete through the string check in
                // cbMeterTypeDefinition_SelectedIndexChanged.
                cbMeterTypeDefinition.SelectedIndex = 0;
                // The fields are reset to a blank setting, which becomes CurrentMeterSetting.
                // SaveFields later treats it as new unless its Guid is found in the document.
                UpdateFields(null);
            }
        }

        /// <summary>
        /// Handles the CheckedChanged event of the ckHex control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void ckHex_CheckedChanged(object sender, EventArgs e)
        {
            // The "0x" labels are shown only in hex mode.
            powerProductionAddressLabel.Visible = powerUsageAddressLabel.Visible = energyProductionAddressLabel.Visible = energyUsageAddressLabel.Visible = ckHex.Checked;

            // The addresses are redrawn in the chosen base from the stored setting. Unsaved edits
            // in the fields are replaced.
            UpdateFields(CurrentMeterSetting);
        }

        /// <summary>
        /// Handles the TextChanged event of the tbModelType control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void tbModelType_TextChanged(object sender, EventArgs e)
        {
            // The preview applies the brand character filter to both brand and model.
            string name = string.Format("{0}-{1}", Regex.Replace(cbBrandName.Text, @"[^a-zA-Z0-9_\,\.\-]", ""), Regex.Replace(tbModelType.Text, @"[^a-zA-Z0-9_\,\.\-]", ""));

            // The placeholder string is swapped for the live name. A real setting has its Name
            // changed in memory only; the document is updated on save.
            if (cbMeterTypeDefinition.SelectedItem is string)
                cbMeterTypeDefinition.Items[cbMeterTypeDefinition.SelectedIndex] = name;
            else if (cbMeterTypeDefinition.SelectedItem is ModBusSettings)
                (cbMeterTypeDefinition.Items[cbMeterTypeDefinition.SelectedIndex] as ModBusSettings).Name = name;
        }
    }
}
