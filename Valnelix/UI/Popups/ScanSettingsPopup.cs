/*
 * A popup that edits a module's scan options: switch-off delay, sensitivity, daylight override and
 * a calibrate-at-next-wake-up flag, placed in the ModuleSettingsPopup panels. FillForm reads only
 * the first module in the list, and each PWStatusImage shows whether its field holds the default
 * or a custom value. The change handlers mark a field custom as soon as the user changes it. Save
 * writes custom values, or the default markers -1 and empty string, then stores the module and
 * makes sure a scan trigger exists for it.
 */
using System.Collections.Generic;

using System.Linq;


using System.Drawing;

using System.Windows.Forms;

using Valnelix.UI;

 

using Valnelix.Dal;

using Valnelix.Core;

using Valnelix.UI.Controls;

 

namespace Valnelix.UI.Popups

{
    public class ScanSettingsPopup : ModuleSettingsPopup

    {

        private System.ComponentModel.IContainer components;

        private PWStatusImage imScanDaylightOverride;

        private PWStatusImage imScanSwitchOffDelay;

        protected PWComboBox cbScanSwitchOffDelay;

        protected PWCheckBox ckScanDaylightOverride;

        protected PWComboBox cbScanSensitivity;

        protected PWCheckBox ckScanSetCalibrate;

        protected PWStatusImage imScanSensitivity;

        private PWHelpIcon pwHelpIcon3;

        private PWHelpIcon pwHelpIcon1;

 

        public ScanSettingsPopup(List<PWModule> mods)

            : base(mods)

        {

            InitializeComponent();

 

            GetTabOrder().AddToTabOrder(cbScanSwitchOffDelay, cbScanSensitivity, ckScanDaylightOverride,

                ckScanSetCalibrate);

            // Item values are strings, so FillForm and SetToDefaults pass the delay through
            // ToString, and Save reads it back with int.Parse.
            cbScanSwitchOffDelay.SetItems(PWTranslate.TranslateList("{1|2|5|10|15|20|30|45|60|90|120|180|240}"));

            cbScanSensitivity.SetItems(PWTranslate.TranslateList("{off|medium|high}"));

            GetTabOrder().AddToTabOrder(tbType, tbName, tbFirmware, btEraseLog, tbNetwork, cbRoom, btRoom,

                cbScanSwitchOffDelay, cbScanSensitivity, ckScanDaylightOverride, ckScanSetCalibrate,

                cbSedMaintenanceInterval, cbSedMaintenanceDuration, 

                btDefaults, btSave, btCancel);

        }

 

        protected override void FillForm()

        {

            base.FillForm();

            var mod = _modules[0];

            // Each status image is set after its control, because setting the control can raise
            // its change handler, which marks the field custom.
            cbScanSensitivity.SelectedValue = mod.GetScanSensitivity();

            // An empty ScanSensitivity, or a negative delay or override, is the stored marker for
            // using the default.
            imScanSensitivity.SetToDefault(mod.ScanSensitivity.Length == 0);

            cbScanSwitchOffDelay.SelectedValue = mod.GetScanSwitchOffDelay().ToString();

            imScanSwitchOffDelay.SetToDefault(mod.ScanSwitchOffDelay < 0);

            ckScanDaylightOverride.Checked = mod.GetScanDaylightOverride();

            imScanDaylightOverride.SetToDefault(mod.ScanDaylightOverride < 0);

            ckScanSetCalibrate.Enabled = ckScanDaylightOverride.Checked;

        }

 

        protected override bool Save()

        {

            // If the base part fails to save, none of the scan fields are written.
            if (!base.Save())

                return false;

            var mod = _modules[0];

            // A custom delay of "15" is stored as 15. When the status image shows default, -1 is
            // stored, whatever the combo box shows.
            mod.ScanSwitchOffDelay = imScanSwitchOffDelay.IsCustom ? int.Parse(cbScanSwitchOffDelay.SelectedValue.ToString()) : -1;

            mod.ScanSensitivity = imScanSensitivity.IsCustom ? cbScanSensitivity.SelectedValue.ToString() : "";

            mod.ScanDaylightOverride = imScanDaylightOverride.IsCustom ? (ckScanDaylightOverride.Checked ? 1 : 0) : -1;

            mod.Store();

            mod.Refresh();

            var trigger = PWTrigger.GetByModule(mod, 1u);

            // An Id of 0 means no trigger 1 is attached to this module. The code then looks for
            // one by the translated name pattern, formatted with the module name.
            if (trigger.Id == 0)

            {
                var nam = "{Scan_{0}}";

                 trigger = PWTrigger.GetByName(string.Format(PWTranslate.T(nam), mod.Name));

                // A trigger found by name is reattached to this module and not created again.
                if(trigger.Id >0)  // moved from other module, fix it:
                {
                    trigger.AddToParent(mod);
                }

                else
                    trigger = PWTrigger.CreateFromModule(mod, 1u, PWTranslate.T(nam));

            }

            if (trigger != null)

            {

                trigger.Store();

            }

            mod.ScanDoCalibration = ckScanSetCalibrate.Checked;

            return true;

        }

 

        protected override void SetToDefaults()

        {

            // The status images are reset last, because setting the controls above runs the change
            // handlers, which mark the fields custom.
            base.SetToDefaults();

            cbScanSensitivity.SelectedValue = PWModule.ScanDefaultSensitivity;

            cbScanSwitchOffDelay.SelectedValue = PWModule.ScanDefaultSwitchOffDelay.ToString();

            ckScanDaylightOverride.Checked = PWModule.ScanDefaultDaylightOverride > 0;

            ckScanSetCalibrate.Checked = false;

            imScanSwitchOffDelay.SetToDefault(true);

            imScanSensitivity.SetToDefault(true);

            imScanDaylightOverride.SetToDefault(true);

        }

 

        /// <summary>
        /// Any selection change, including one made in code, marks the delay as custom.
        /// </summary>
        private void cbScanSwitchOffDelay_SelectedIndexChanged(object sender, System.EventArgs e)

        {

            imScanSwitchOffDelay.SetToDefault(false);

        }

 

        private void cbScanSensitivity_SelectedIndexChanged(object sender, System.EventArgs e)

        {

            imScanSensitivity.SetToDefault(false);

        }

 

        private void ckScanDaylightOverride_CheckedChanged(object sender, System.EventArgs e)

        {

            imScanDaylightOverride.SetToDefault(false);

            // Calibration can only be requested while daylight override is checked.
            ckScanSetCalibrate.Enabled = ckScanDaylightOverride.Checked;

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
        /// Designer layout: adds the scan controls to the inherited pnModuleSettingsMain and moves
        /// or resizes the base panels and buttons around it.
        /// </summary>
        private void InitializeComponent()

        {

            Label label17;

            Label label21;

            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ScanSettingsPopup));

            this.cbScanSwitchOffDelay = new PWComboBox();

            this.ckScanDaylightOverride = new PWCheckBox();

            this.cbScanSensitivity = new PWComboBox();

            this.ckScanSetCalibrate = new PWCheckBox();

            this.imScanSwitchOffDelay = new PWStatusImage();

            this.imScanSensitivity = new PWStatusImage();

            this.imScanDaylightOverride = new PWStatusImage();

            this.pwHelpIcon3 = new PWHelpIcon();

            this.pwHelpIcon1 = new PWHelpIcon();

            label17 = new Label();

            label21 = new Label();

            this.pnModuleSettingsMain.SuspendLayout();

            this.pnModule.SuspendLayout();

            this.pnWakeUp.SuspendLayout();

            ((System.ComponentModel.ISupportInitialize)(this.imSedMaintenanceDuration)).BeginInit();

            this.pnSettingsMain.SuspendLayout();

            this.pnMain.SuspendLayout();

            ((System.ComponentModel.ISupportInitialize)(this.imScanSwitchOffDelay)).BeginInit();

            ((System.ComponentModel.ISupportInitialize)(this.imScanSensitivity)).BeginInit();

            ((System.ComponentModel.ISupportInitialize)(this.imScanDaylightOverride)).BeginInit();

            this.SuspendLayout();

            // 

            // pnModuleSettingsMain

            // 

            this.pnModuleSettingsMain.Controls.Add(this.pwHelpIcon1);

            this.pnModuleSettingsMain.Controls.Add(this.pwHelpIcon3);

            this.pnModuleSettingsMain.Controls.Add(this.imScanDaylightOverride);

            this.pnModuleSettingsMain.Controls.Add(this.imScanSensitivity);

            this.pnModuleSettingsMain.Controls.Add(this.imScanSwitchOffDelay);

            this.pnModuleSettingsMain.Controls.Add(this.ckScanSetCalibrate);

            this.pnModuleSettingsMain.Controls.Add(this.cbScanSwitchOffDelay);

            this.pnModuleSettingsMain.Controls.Add(this.ckScanDaylightOverride);

            this.pnModuleSettingsMain.Controls.Add(label17);

            this.pnModuleSettingsMain.Controls.Add(this.cbScanSensitivity);

            this.pnModuleSettingsMain.Controls.Add(label21);

            this.pnModuleSettingsMain.Location = new Point(0, 126);

            this.pnModuleSettingsMain.Size = new Size(381, 97);

            // 

            // pnModule

            // 

            this.pnModule.Size = new Size(381, 116);

            // 

            // pnModules

            // 

            this.pnModules.Location = new Point(0, 116);

            // 

            // pnWakeUp

            // 

            this.pnWakeUp.Location = new Point(0, 223);

            this.pnWakeUp.Controls.SetChildIndex(this.cbSedMaintenanceInterval, 0);

            this.pnWakeUp.Controls.SetChildIndex(this.cbSedMaintenanceDuration, 0);

            this.pnWakeUp.Controls.SetChildIndex(this.imSedMaintenanceDuration, 0);

            this.pnWakeUp.Controls.SetChildIndex(this.label6, 0);

            this.pnWakeUp.Controls.SetChildIndex(this.label7, 0);

            // 

            // tbNetwork

            // 

            this.tbNetwork.Location = new Point(9, 89);

            // 

            // label4

            // 

            this.label4.Location = new Point(6, 74);

            // 

            // label5

            // 

            this.label5.Location = new Point(119, 74);

            // 

            // cbRoom

            // 

            this.cbRoom.Location = new Point(121, 89);

            // 

            // btRoom

            // 

            this.btRoom.Location = new Point(351, 88);

            // 

            // lbRoomDate

            // 

            this.lbRoomDate.Location = new Point(231, 74);

            // 

            // pnSettingsMain

            // 

            this.pnSettingsMain.Size = new Size(381, 272);

            // 

            // btCancel

            // 

            this.btCancel.Location = new Point(283, 10);

            // 

            // btSave

            // 

            this.btSave.Location = new Point(181, 10);

            // 

            // pnMain

            // 

            this.pnMain.Size = new Size(381, 403);

            // 

            // _lbTitle

            // 

            this._lbTitle.Size = new Size(137, 19);

            this._lbTitle.Text = "{Scan settings}";

            // 

            // bbBottom

            // 

            this.bbBottom.Location = new Point(2, 430);

            // 

            // label17

            // 

            label17.AutoSize = true;

            label17.BackColor = Color.Transparent;

            label17.Location = new Point(177, 10);

            label17.Name = "label17";

            label17.Size = new Size(66, 13);

            label17.TabIndex = 39;

            label17.Text = "{Sensitivity}";

            // 

            // label21

            // 

            label21.AutoSize = true;

            label21.BackColor = Color.Transparent;

            label21.Location = new Point(6, 10);

            label21.Name = "label21";

            label21.Size = new Size(119, 13);

            label21.TabIndex = 36;

            label21.Text = "{Scan switch off delay}";

            // 

            // cbScanSwitchOffDelay

            // 

            this.cbScanSwitchOffDelay.Data = null;

            this.cbScanSwitchOffDelay.DisplayMember = "Title";

            this.cbScanSwitchOffDelay.DropDownStyle = ComboBoxStyle.DropDownList;

            this.cbScanSwitchOffDelay.Location = new Point(23, 26);

            this.cbScanSwitchOffDelay.Name = "cbScanSwitchOffDelay";

            this.cbScanSwitchOffDelay.SelectedItem = null;

            this.cbScanSwitchOffDelay.Size = new Size(70, 21);

            this.cbScanSwitchOffDelay.TabIndex = 0;

            this.cbScanSwitchOffDelay.ValueMember = "DataValue";

            this.cbScanSwitchOffDelay.SelectedIndexChanged += new System.EventHandler(this.cbScanSwitchOffDelay_SelectedIndexChanged);

            // 

            // ckScanDaylightOverride

            // 

            this.ckScanDaylightOverride.AutoSize = true;

            this.ckScanDaylightOverride.Location = new Point(23, 55);

            this.ckScanDaylightOverride.Name = "ckScanDaylightOverride";

            this.ckScanDaylightOverride.Size = new Size(118, 17);

            this.ckScanDaylightOverride.TabIndex = 2;

            this.ckScanDaylightOverride.Text = "{Daylight override}";

            this.ckScanDaylightOverride.UseVisualStyleBackColor = true;

            this.ckScanDaylightOverride.CheckedChanged += new System.EventHandler(this.ckScanDaylightOverride_CheckedChanged);

            // 

            // cbScanSensitivity

            // 

            this.cbScanSensitivity.Data = null;

            this.cbScanSensitivity.DisplayMember = "Title";

            this.cbScanSensitivity.DropDownStyle = ComboBoxStyle.DropDownList;

            this.cbScanSensitivity.Location = new Point(194, 26);

            this.cbScanSensitivity.Name = "cbScanSensitivity";

            this.cbScanSensitivity.SelectedItem = null;

            this.cbScanSensitivity.Size = new Size(89, 21);

            this.cbScanSensitivity.TabIndex = 1;

            this.cbScanSensitivity.ValueMember = "DataValue";

            this.cbScanSensitivity.SelectedIndexChanged += new System.EventHandler(this.cbScanSensitivity_SelectedIndexChanged);

            // 

            // ckScanSetCalibrate

            // 

            this.ckScanSetCalibrate.AutoSize = true;

            this.ckScanSetCalibrate.Location = new Point(42, 78);

            this.ckScanSetCalibrate.Name = "ckScanSetCalibrate";

            this.ckScanSetCalibrate.Size = new Size(161, 17);

            this.ckScanSetCalibrate.TabIndex = 3;

            this.ckScanSetCalibrate.Text = "{Calibrate at next wake-up}";

            this.ckScanSetCalibrate.UseVisualStyleBackColor = true;

            // 

            // imScanSwitchOffDelay

            // 

            this.imScanSwitchOffDelay.BackColor = Color.Transparent;

            this.imScanSwitchOffDelay.Image = ((Image)(resources.GetObject("imScanSwitchOffDelay.Image")));

            this.imScanSwitchOffDelay.Location = new Point(9, 29);

            this.imScanSwitchOffDelay.Name = "imScanSwitchOffDelay";

            this.imScanSwitchOffDelay.Size = new Size(14, 14);

            this.imScanSwitchOffDelay.SizeMode = PictureBoxSizeMode.CenterImage;

            this.imScanSwitchOffDelay.Status = PWStatusImage.StatusValues.Default;

            this.imScanSwitchOffDelay.TabIndex = 66;

            this.imScanSwitchOffDelay.TabStop = false;

            // 

            // imScanSensitivity

            // 

            this.imScanSensitivity.BackColor = Color.Transparent;

            this.imScanSensitivity.Image = ((Image)(resources.GetObject("imScanSensitivity.Image")));

            this.imScanSensitivity.Location = new Point(180, 29);

            this.imScanSensitivity.Name = "imScanSensitivity";

            this.imScanSensitivity.Size = new Size(14, 14);

            this.imScanSensitivity.SizeMode = PictureBoxSizeMode.CenterImage;

            this.imScanSensitivity.Status = PWStatusImage.StatusValues.Default;

            this.imScanSensitivity.TabIndex = 66;

            this.imScanSensitivity.TabStop = false;

            // 

            // imScanDaylightOverride

            // 

            this.imScanDaylightOverride.BackColor = Color.Transparent;

            this.imScanDaylightOverride.Image = ((Image)(resources.GetObject("imScanDaylightOverride.Image")));

            this.imScanDaylightOverride.Location = new Point(9, 55);

            this.imScanDaylightOverride.Name = "imScanDaylightOverride";

            this.imScanDaylightOverride.Size = new Size(14, 14);

            this.imScanDaylightOverride.SizeMode = PictureBoxSizeMode.CenterImage;

            this.imScanDaylightOverride.Status = PWStatusImage.StatusValues.Default;

            this.imScanDaylightOverride.TabIndex = 68;

            this.imScanDaylightOverride.TabStop = false;

            // 

            // pwHelpIcon3

            // 

            this.pwHelpIcon3.BackColor = Color.Transparent;

            this.pwHelpIcon3.Font = new Font(Util.FontName, 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));

            this.pwHelpIcon3.ForeColor = Color.White;

            this.pwHelpIcon3.HelpText = "{rtf:SED, Scan Switch off delay}";

            this.pwHelpIcon3.HelpTitle = "{Scan switch off delay}";

            this.pwHelpIcon3.Image = ((Image)(resources.GetObject("pwHelpIcon3.Image")));

            this.pwHelpIcon3.ImageInflation = 1;

            this.pwHelpIcon3.ImageOnControl = ImageLayout.Center;

            this.pwHelpIcon3.Location = new Point(98, 28);

            this.pwHelpIcon3.Name = "pwHelpIcon3";

            this.pwHelpIcon3.Size = new Size(18, 18);

            this.pwHelpIcon3.StatusLocation = new Point(0, 0);

            this.pwHelpIcon3.StatusSize = 0;

            this.pwHelpIcon3.TabIndex = 87;

            this.pwHelpIcon3.TextOnImage = TextImageRelation.Overlay;

            this.pwHelpIcon3.TextTop = 0;

            this.pwHelpIcon3.Title = "";

            // 

            // pwHelpIcon1

            // 

            this.pwHelpIcon1.BackColor = Color.Transparent;

            this.pwHelpIcon1.Font = new Font(Util.FontName, 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));

            this.pwHelpIcon1.ForeColor = Color.White;

            this.pwHelpIcon1.HelpText = "{rtf:Scan, Daylight override}";

            this.pwHelpIcon1.HelpTitle = "{Daylight override}";

            this.pwHelpIcon1.Image = ((Image)(resources.GetObject("pwHelpIcon1.Image")));

            this.pwHelpIcon1.ImageInflation = 1;

            this.pwHelpIcon1.ImageOnControl = ImageLayout.Center;

            this.pwHelpIcon1.Location = new Point(263, 55);

            this.pwHelpIcon1.Name = "pwHelpIcon1";

            this.pwHelpIcon1.Size = new Size(18, 18);

            this.pwHelpIcon1.StatusLocation = new Point(0, 0);

            this.pwHelpIcon1.StatusSize = 0;

            this.pwHelpIcon1.TabIndex = 88;

            this.pwHelpIcon1.TextOnImage = TextImageRelation.Overlay;

            this.pwHelpIcon1.TextTop = 0;

            this.pwHelpIcon1.Title = "";

            // 

            // ScanSettingsPopup

            // 

            this.AutoScaleDimensions = new SizeF(6F, 13F);

            this.ClientSize = new Size(385, 442);

            this.DefaultButtonVisible = true;

            this.Name = "ScanSettingsPopup";

            this.Text = "{Scan settings}";

            this.pnModuleSettingsMain.ResumeLayout(false);

            this.pnModuleSettingsMain.PerformLayout();

            this.pnModule.ResumeLayout(false);

            this.pnModule.PerformLayout();

            this.pnWakeUp.ResumeLayout(false);

            this.pnWakeUp.PerformLayout();

            ((System.ComponentModel.ISupportInitialize)(this.imSedMaintenanceDuration)).EndInit();

            this.pnSettingsMain.ResumeLayout(false);

            this.pnMain.ResumeLayout(false);

            ((System.ComponentModel.ISupportInitialize)(this.imScanSwitchOffDelay)).EndInit();

            ((System.ComponentModel.ISupportInitialize)(this.imScanSensitivity)).EndInit();

            ((System.ComponentModel.ISupportInitialize)(this.imScanDaylightOverride)).EndInit();

            this.ResumeLayout(false);

            this.PerformLayout();

        }

    }

}
