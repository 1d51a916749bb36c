/*
 * Shows and edits the settings of one ModBus meter module, and only modules of type 1004 get a
 * popup. ShowSettings builds it and records the parent control. The constructor subscribes to
 * module-info updates, and Exit removes that subscription. FillForm loads the module's fields and
 * the log-interval choices, and RefreshInfo pulls the live meter readings, both at load and on
 * each update. Save writes the chosen log interval back to the module.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Valnelix.Dal;
using Valnelix.Util;
using Valnelix.UI;
using Valnelix.UI.Controls;
using Valnelix.UI.Forms;

namespace Valnelix.UI.Popups
{
    public partial class ModBusMeterSettingsPopup : SettingsPopup
    {
        protected PWModule _module;
        /// <summary>
        /// Set by RefreshInfo on each call and read by btViewData_Click, so it holds the meter
        /// found at the latest refresh and can be null.
        /// </summary>
        protected PWCustomMeter _meter;

        #region Constructor

        /// <summary>
        /// Builds the controls only, with no module, no tab order and no event subscription.
        /// </summary>
        public ModBusMeterSettingsPopup()
        {
            InitializeComponent();
        }

        public ModBusMeterSettingsPopup(PWModule mod)
        {
            // Set before InitializeComponent, so the base popup knows this before its controls are
            // built.
            DefaultButtonVisible = false;
            InitializeComponent();
            _module = mod;


            // In the designer the constructor stops here, so no global event handler is attached
            // there.
            if (IsDesignerHosted)
                return;

            // This handler is removed again in Exit. It fires for every module, so the handler
            // below filters by module.
            Valnelix.UI.Util.onModuleInfoUpdate += new Valnelix.UI.Util.ModuleInfoUpdateHandler(Util_onModuleInfoUpdate);

            lbImage.ImageList = Valnelix.Images.Util.GetImageList(48);

            GetTabOrder().AddToTabOrder(this.tbType, this.tbName, this.tbUsage, this.tbProduction,
                             this.tbTotalUsage, this.tbTotalProduction, this.tbMeterModel,
                             this.tbBusAddress, this.cbLogInterval, this.tbTcpModule, this.tbIpAddress, this.tbTcpPort,
                             this.btDefaults, this.btSave, this.btCancel);

            btDefaults.Visible = false;
        }

        private void Util_onModuleInfoUpdate(PWModule mod)
        {                        
            // Reference comparison, so only updates carrying this exact module object refresh the
            // form.
            if (mod == _module)
            {
                this.RefreshInfo(mod);                
            }
        }
        #endregion 

        #region Event Methods

        /// <summary>
        /// Returns null for any module type other than 1004, so callers must check. The parent
        /// stored here becomes the owner of the telegram dialog.
        /// </summary>
        public static ModBusMeterSettingsPopup ShowSettings(Control parent, PWModule mod)
        {
            ModBusMeterSettingsPopup result;
            switch (mod.Type)
            {
                case 1004:
                    result = new ModBusMeterSettingsPopup(mod);
                    break;

                default:
                    return null;
            }

            result._parent = parent;
            return result;
        }

        
        public override void EnableEventScript()
        {
            this.SetEventScript(_module);
        }

        public override void Exit()
        {
            // Delegate removal matches by target and method, so a new delegate instance still
            // detaches the one added in the constructor.
            Valnelix.UI.Util.onModuleInfoUpdate -= new Valnelix.UI.Util.ModuleInfoUpdateHandler(Util_onModuleInfoUpdate);
            base.Exit();
        }

        
        #endregion 
     
        #region Protected Methods

        private void SetImage(PWModule mod)
        {
            lbImage.ImageKey = Valnelix.UI.Util.GetModuleImage(mod, lbImage.ImageList);
        }

        protected override void FillForm()
        {
            base.FillForm();

            SetImage(_module);

            this.tbType.Text = _module.TypeNameTitle;
            this.tbName.Text = _module.Name;

            // The 60 entry is always offered. The 15 and 5 entries, and enabling the combo when
            // not read-only, depend only on the feature flags.
            cbLogInterval.Items.Add(new PWItem(60, "60"));

            if (Core.PWApplication.F_15IntervalSubmeters)
            {
                cbLogInterval.Items.Add(new PWItem(15, "15"));
                cbLogInterval.Enabled = !ReadOnly;
            }

            if (Core.PWApplication.F_5IntervalSubmeters)
            {
                this.cbLogInterval.Items.Add(new PWItem(5, "5"));
                this.cbLogInterval.Enabled = !this.ReadOnly;
            }


            this.cbLogInterval.SelectedItem = new PWItem(_module.LogInterval, _module.LogInterval.ToString());

            // The meter model and bus address come from module parameters and fall back to an
            // empty string when unset.
            this.tbMeterModel.Text = _module.GetParameter("modl", "");
            this.tbBusAddress.Text = _module.GetParameter("mbad", "");

            if (_module.Gateway != null)
            {
                this.tbTcpModule.Text = _module.Gateway.Model;
                this.tbIpAddress.Text = _module.Gateway.Host;
                this.tbTcpPort.Text = _module.Gateway.Port.ToString();
                RefreshInfo(_module);
            }
            else
            {
                this.tbTcpModule.Text = "";
                this.tbIpAddress.Text = "";
                this.tbTcpPort.Text = "";
            }

            RefreshInfo(_module);
           
        }


        protected override bool Save()
        {
            // When the base save fails, nothing about the interval is stored.
            if (!base.Save())
                return false;

            // Save the log interval
            if (Core.PWApplication.F_5IntervalSubmeters && cbLogInterval.SelectedValue is int && (int)cbLogInterval.SelectedValue == 5)
            {
                // The table is altered before the module is stored with the new interval.
                PWMinuteLog.AlterTable(5);
                _module.LogInterval = 5;
                _module.Store();
            }

            // For example, with the 15 flag on and 15 selected, this alters the minute-log table
            // for 15 and then stores the module with LogInterval 15.
            if (Core.PWApplication.F_15IntervalSubmeters && cbLogInterval.SelectedValue is int && (int)cbLogInterval.SelectedValue == 15)
            {
                PWMinuteLog.AlterTable(15);
                _module.LogInterval = 15;
                _module.Store();
            }

            // The 60 interval is stored without altering the minute-log table.
            if (cbLogInterval.SelectedValue is int && (int)cbLogInterval.SelectedValue == 60)
            {
                _module.LogInterval = 60;
                _module.Store();
            }

            _module.Refresh();

            return true;
        }

        #endregion 

        #region Private Methods

        private void RefreshInfo(PWModule mod)
        {
            // The lookup uses the popup's own module rather than the argument. For a type 1004
            // module with no meter found, the reading fields keep their earlier values.
            _meter = PWCustomMeter.Find(_module);
            switch (mod.Type)
            {
                case 1004:
                    {
                        if (_meter == null)
                            break;
                        
                        tbUsage.Value = _meter.CurrentUsage;
                        tbProduction.Value = _meter.CurrentProduction;
                        tbTotalUsage.Value = _meter.TotalUsage;
                        tbTotalProduction.Value = _meter.TotalProduction;                 
                    }
                    break;
                
                default:
                    
                    break;
            }

        }

        private void btViewData_Click(object sender, EventArgs e)
        {
            // Shows the meter's last telegram as plain text in a dialog placed at this popup's
            // top-left corner.
            string telegram = _meter.LastTelegram;
            HelpTextPopup pop = new HelpTextPopup(_module.Name, telegram);
            pop.PopupLocation = this.PointToScreen(new Point(0, 0));
            pop.PlainText = true;
            pop.ShowDialog(_parent);
        }

        #endregion Private Methods

        private void cbLogInterval_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A change of interval enables Save only when at least one extra interval feature is
            // on and the popup is not read-only.
            if (Core.PWApplication.F_15IntervalSubmeters || Core.PWApplication.F_5IntervalSubmeters)
            {
                btSave.Enabled = !ReadOnly;
            }
        }

    }
}
