/*
 * Runs a settings screen that shows one sub-panel at a time, chosen by name from the navigation
 * combo box, from Alt+Shift shortcuts or through the static ShowPanel. _ShowPanel maps each name
 * to a panel. It asks the current panel whether it may be left, then exits and hides it, and shows
 * and focuses the new one. The names "modules", "meters" and "backup" instead start a wizard or a
 * save dialog and leave the current panel shown. SwitchPanel pushes the current name on a stack,
 * which the back button and Alt+Shift+Backspace pop. The static ShowPanel depends on Instance,
 * which the most recently constructed screen sets.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Valnelix.UI.Controls;
using Valnelix.UI;
using Valnelix.Util;
using ZenmeVio.Panels;
using Valnelix.Core;
using Valnelix.Settings;

namespace ZenmeVio.Screens
{
    public class SettingsScreen : PWMainPanel
    {
        private System.ComponentModel.IContainer components = null;
        private SettingsMenuPanel pnMenu;
        private AppliancesPanel pnAppliances;
        private GroupsPanel pnGroups;
        private RoomsPanel pnRooms;
        private TariffsPanel pnTariffs;
        private ProgramPanel pnProgram;
        private SystemPanel pnSystem;
        private PersonalInfoPanel pnPersonalInfo;
        private SaveFileDialog sfDlg;
        private PWComboBox cbNavigation;
        private Label label1;

        /// <summary>
        /// The combo box shows each entry's Title and binds its DataValue as the selected value,
        /// and _ShowPanel receives that value as a panel name.
        /// </summary>
        private List<PWItem> _navigation = new List<PWItem>();
        /// <summary>
        /// Holds earlier panel names with the most recent on top. Only SwitchPanel pushes onto it,
        /// and every Init clears it.
        /// </summary>
        private Stack<string> _viewStack = new Stack<string>();
        /// <summary>
        /// The constructor sets this so the static ShowPanel can reach the screen. Each new
        /// SettingsScreen replaces the previous value.
        /// </summary>
        private static SettingsScreen Instance;
        private PWSubPanel _activePanel;
        private string _activePanelName;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.cbNavigation = new PWComboBox();
            this.label1 = new Label();
            this.pnGroups = new GroupsPanel();
            this.pnRooms = new RoomsPanel();
            this.pnAppliances = new AppliancesPanel();
            this.pnTariffs = new TariffsPanel();
            this.pnPersonalInfo = new PersonalInfoPanel();
            this.pnProgram = new ProgramPanel();
            this.pnSystem = new SystemPanel();
            this.pnMenu = new SettingsMenuPanel();
            this.sfDlg = new SaveFileDialog();
            this.pnTop.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnTop
            // 
            this.pnTop.Controls.Add(this.cbNavigation);
            this.pnTop.Controls.Add(this.label1);
            this.pnTop.Size = new System.Drawing.Size(946, 25);
            this.pnTop.Controls.SetChildIndex(this.btBack, 0);
            this.pnTop.Controls.SetChildIndex(this.lbTopTitle, 0);
            this.pnTop.Controls.SetChildIndex(this.label1, 0);
            this.pnTop.Controls.SetChildIndex(this.cbNavigation, 0);
            // 
            // lbTopTitle
            // 
            this.lbTopTitle.Size = new System.Drawing.Size(142, 13);
            this.lbTopTitle.Text = "{Settings / Main menu}";
            // 
            // btBack
            // 
            this.btBack.Click += new EventHandler(this.btBack_Click);
            // 
            // cbNavigation
            // 
            this.cbNavigation.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.cbNavigation.Data = null;
            this.cbNavigation.DisplayMember = "Title";
            this.cbNavigation.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbNavigation.FormattingEnabled = true;
            this.cbNavigation.Location = new System.Drawing.Point(778, 3);
            this.cbNavigation.Name = "cbNavigation";
            this.cbNavigation.SelectedItem = null;
            this.cbNavigation.Size = new System.Drawing.Size(154, 21);
            this.cbNavigation.TabIndex = 0;
            this.cbNavigation.ValueMember = "DataValue";
            this.cbNavigation.SelectedIndexChanged += new EventHandler(this.cbNavigation_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.label1.Location = new System.Drawing.Point(584, 6);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(188, 13);
            this.label1.TabIndex = 4;
            this.label1.Text = "{Navigate to}";
            this.label1.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // pnGroups
            // 
            this.pnGroups.BackColor = System.Drawing.Color.Transparent;
            this.pnGroups.Dock = DockStyle.Fill;
            this.pnGroups.Font = new System.Drawing.Font(Valnelix.UI.Util.FontName, 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.pnGroups.Location = new System.Drawing.Point(0, 0);
            this.pnGroups.Margin = new Padding(3, 4, 3, 4);
            this.pnGroups.Name = "pnGroups";
            this.pnGroups.Size = new System.Drawing.Size(946, 655);
            this.pnGroups.TabIndex = 3;
            this.pnGroups.Visible = false;
            // 
            // pnRooms
            // 
            this.pnRooms.BackColor = System.Drawing.Color.Transparent;
            this.pnRooms.Dock = DockStyle.Fill;
            this.pnRooms.Font = new System.Drawing.Font(Valnelix.UI.Util.FontName, 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.pnRooms.Location = new System.Drawing.Point(0, 0);
            this.pnRooms.Margin = new Padding(3, 4, 3, 4);
            this.pnRooms.Name = "pnRooms";
            this.pnRooms.Size = new System.Drawing.Size(946, 655);
            this.pnRooms.TabIndex = 3;
            this.pnRooms.Visible = false;
            // 
            // pnAppliances
            // 
            this.pnAppliances.BackColor = System.Drawing.Color.Transparent;
            this.pnAppliances.Dock = DockStyle.Fill;
            this.pnAppliances.Font = new System.Drawing.Font(Valnelix.UI.Util.FontName, 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.pnAppliances.Location = new System.Drawing.Point(0, 0);
            this.pnAppliances.Margin = new Padding(3, 4, 3, 4);
            this.pnAppliances.Name = "pnAppliances";
            this.pnAppliances.Size = new System.Drawing.Size(946, 655);
            this.pnAppliances.TabIndex = 3;
            this.pnAppliances.Visible = false;
            // 
            // pnTariffs
            // 
            this.pnTariffs.BackColor = System.Drawing.Color.Transparent;
            this.pnTariffs.Dock = DockStyle.Fill;
            this.pnTariffs.Font = new System.Drawing.Font(Valnelix.UI.Util.FontName, 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.pnTariffs.Location = new System.Drawing.Point(0, 0);
            this.pnTariffs.Margin = new Padding(3, 4, 3, 4);
            this.pnTariffs.Name = "pnTariffs";
            this.pnTariffs.Size = new System.Drawing.Size(946, 655);
            this.pnTariffs.TabIndex = 3;
            this.pnTariffs.Visible = false;
            // 
            // pnPersonalInfo
            // 
            this.pnPersonalInfo.BackColor = System.Drawing.Color.Transparent;
            this.pnPersonalInfo.Dock = DockStyle.Fill;
            this.pnPersonalInfo.Font = new System.Drawing.Font(Valnelix.UI.Util.FontName, 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.pnPersonalInfo.Location = new System.Drawing.Point(0, 0);
            this.pnPersonalInfo.Margin = new Padding(3, 4, 3, 4);
            this.pnPersonalInfo.Name = "pnPersonalInfo";
            this.pnPersonalInfo.Size = new System.Drawing.Size(946, 655);
            this.pnPersonalInfo.TabIndex = 3;
            this.pnPersonalInfo.Visible = false;
            // 
            // pnProgram
            // 
            this.pnProgram.BackColor = System.Drawing.Color.Transparent;
            this.pnProgram.Dock = DockStyle.Fill;
            this.pnProgram.Font = new System.Drawing.Font(Valnelix.UI.Util.FontName, 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.pnProgram.Location = new System.Drawing.Point(0, 0);
            this.pnProgram.Margin = new Padding(3, 4, 3, 4);
            this.pnProgram.Name = "pnProgram";
            this.pnProgram.Size = new System.Drawing.Size(946, 655);
            this.pnProgram.TabIndex = 3;
            this.pnProgram.Visible = false;
            // 
            // pnSystem
            // 
            this.pnSystem.BackColor = System.Drawing.Color.Transparent;
            this.pnSystem.Dock = DockStyle.Fill;
            this.pnSystem.Font = new System.Drawing.Font(Valnelix.UI.Util.FontName, 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.pnSystem.Location = new System.Drawing.Point(0, 0);
            this.pnSystem.Margin = new Padding(3, 4, 3, 4);
            this.pnSystem.Name = "pnSystem";
            this.pnSystem.Size = new System.Drawing.Size(946, 655);
            this.pnSystem.TabIndex = 3;
            this.pnSystem.Visible = false;
            // 
            // pnMenu
            // 
            this.pnMenu.BackColor = System.Drawing.Color.Transparent;
            this.pnMenu.Dock = DockStyle.Fill;
            this.pnMenu.Font = new System.Drawing.Font(Valnelix.UI.Util.FontName, 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.pnMenu.Location = new System.Drawing.Point(0, 0);
            this.pnMenu.Margin = new Padding(3, 4, 3, 4);
            this.pnMenu.Name = "pnMenu";
            this.pnMenu.Size = new System.Drawing.Size(946, 655);
            this.pnMenu.TabIndex = 3;
            // 
            // SettingsScreen
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.Controls.Add(this.pnMenu);
            this.Controls.Add(this.pnGroups);
            this.Controls.Add(this.pnRooms);
            this.Controls.Add(this.pnAppliances);
            this.Controls.Add(this.pnPersonalInfo);
            this.Controls.Add(this.pnTariffs);
            this.Controls.Add(this.pnProgram);
            this.Controls.Add(this.pnSystem);
            this.Name = "SettingsScreen";
            this.Size = new System.Drawing.Size(946, 655);
            this.Controls.SetChildIndex(this.pnTariffs, 0);
            this.Controls.SetChildIndex(this.pnSystem, 0);
            this.Controls.SetChildIndex(this.pnProgram, 0);
            this.Controls.SetChildIndex(this.pnPersonalInfo, 0);
            this.Controls.SetChildIndex(this.pnAppliances, 0);
            this.Controls.SetChildIndex(this.pnRooms, 0);
            this.Controls.SetChildIndex(this.pnGroups, 0);
            this.Controls.SetChildIndex(this.pnMenu, 0);
            this.Controls.SetChildIndex(this.pnTop, 0);
            this.pnTop.ResumeLayout(false);
            this.pnTop.PerformLayout();
            this.ResumeLayout(false);
        }

        public SettingsScreen()
        {
            // This is set first, because a call to the static ShowPanel before any screen exists
            // would throw a NullReferenceException.
            Instance = this;
            _activePanel = null;
            InitializeComponent();
            this.AddTopKeyDownHandler(SettingsScreen_KeyDown);
        }

        public override void Init(bool firsttime)
        {
            if (firsttime)
            {
                // The list and the MayLeave handler are built only on the first Init, so neither
                // is added twice.
                _navigation.Add(new PWItem("menu", _T("{Main menu}")));
                _navigation.Add(new PWItem("appliances", _T("{Appliances}")));
                _navigation.Add(new PWItem("rooms", _T("{Rooms}")));
                _navigation.Add(new PWItem("groups", _T("{Groups}")));
                _navigation.Add(new PWItem("modules", _T("{Add modules}")));
                // The "meters" entry is added only when the meter wizard executable exists and one
                // of the two metering flags is set, so the list holds ten or eleven entries.
                if (PWApplication.Paths.MeterWizardExe() != null && PWApplication.Paths.MeterWizardExe().Exists)
                {
                    if (PWSettings.F_CalberixModbus || PWSettings.F_Submetering)
                    {
                        _navigation.Add(new PWItem("meters", _T("{Add meters}")));
                    }
                }
                _navigation.Add(new PWItem("system", _T("{System}")));
                _navigation.Add(new PWItem("backup", _T("{Back up}")));
                _navigation.Add(new PWItem("support", _T("{Personal info}")));
                _navigation.Add(new PWItem("tariffs", _T("{Energy tariffs}")));
                _navigation.Add(new PWItem("program", _T("{Program}")));
                cbNavigation.Data = _navigation;
                GetTabOrder().AddToTabOrder(cbNavigation, pnMenu, pnAppliances, pnRooms, pnGroups, pnSystem, pnPersonalInfo, pnTariffs, pnProgram);
                MayLeave += SettingsScreen_MayLeave;
            }
            // Every Init drops the back history and returns to the main menu, so Back never leads
            // to a panel from an earlier visit.
            _viewStack.Clear();
            ShowPanel("menu");
        }

        private bool SettingsScreen_MayLeave()
        {
            // Leaving is allowed when no panel is active. Otherwise the active panel's own check
            // decides.
            return _activePanel == null || _activePanel.CheckMayLeave();
        }

        public override void Exit(bool closing)
        {
            if (_activePanel != null)
            {
                _activePanel.Exit(closing);
            }
        }

        public override void OnHide()
        {
            // This runs the same leave check and Exit as any switch. If the active panel refuses,
            // it stays shown.
            ShowPanel("menu");
        }

        public static void ShowPanel(string name)
        {
            Instance._ShowPanel(name);
        }

        public void _ShowPanel(string name)
        {
            if (name == null)
            {
                name = "menu";
            }
            if (name == _activePanelName)
            {
                return; // Already showing requested panel
            }
            PWSubPanel new_panel = null;
            switch (name.ToLower())
            {
                case "menu":
                    new_panel = pnMenu;
					break;
                case "appliances":
                    new_panel = pnAppliances;
					break;
                case "groups":
                    new_panel = pnGroups;
					break;
                case "rooms":
                    new_panel = pnRooms;
					break;
                case "tariffs":
                    new_panel = pnTariffs;
					break;
                case "program":
                    new_panel = pnProgram;
					break;
                case "system":
                    new_panel = pnSystem;
					break;
                case "support":
                    // In read-only mode new_panel stays null, and the null check below turns that
                    // into the main menu.
                    if (!PWSettings.ReadOnly)
                    {
                        new_panel = pnPersonalInfo;
						break;		
                    }
                    else
                    {
                        break;
                    }
                // Action entries return before the switch, so the current panel, _activePanelName
                // and the combo box selection stay unchanged.
                case "modules":
                    if (!PWSettings.ReadOnly)
                    {
                        MainForm.Instance.StartAddModuleWizard();
                    }
                    return;
                case "meters":
                    if (!PWSettings.ReadOnly)
                    {
                        if (PWSettings.F_CalberixModbus || PWSettings.F_Submetering)
                        {
                            MainForm.Instance.StartMeterWizard();
                        }
                    }
                    return;
                case "backup":
                    Backup();
                    return;
                // Unknown names are ignored, and nothing changes.
                default:
                    return;
            }
            if (new_panel == null)
            {
                new_panel = pnMenu;
            }
            if (_activePanel != null)
            {
                // A refusal abandons the whole switch, and the old panel stays active and visible.
                if (!_activePanel.CheckMayLeave())
                {
                    return;
                }
                PWSubPanel old_panel = _activePanel;
                // _activePanel is cleared before old_panel.Exit runs, so a MayLeave check that
                // runs during Exit sees no active panel and passes. The new panel then takes the
                // old panel's bounds before the old one is hidden.
                _activePanel = null;
                old_panel.Exit(false);
                new_panel.Location = old_panel.Location;
                new_panel.Size = old_panel.Size;
                old_panel.Visible = false;
            }
            SetTitle(new_panel.Title);
            new_panel.Dock = DockStyle.Fill;
            new_panel.BringToFront();
            new_panel.Visible = true;
            _activePanel = new_panel;
            // The name is stored as given, not lowercased, and the early-return check at the top
            // compares against this stored value.
            _activePanelName = name;
            Control ctrlfocus = new_panel.GetTabOrder().FirstInTabOrder;
            if (ctrlfocus != null)
            {
                ctrlfocus.Focus();
            }
            // Setting SelectedValue raises SelectedIndexChanged, but the handler ignores the event
            // unless the combo box has focus.
            cbNavigation.SelectedValue = name;
        }

        public void SwitchPanel(string name)
        {
            // The current name is saved only when a panel is active, so the first panel shown
            // after Init leaves the stack empty.
            if (_activePanel != null)
            {
                _viewStack.Push(_activePanelName);
            }
            ShowPanel(name);
        }

        private void cbNavigation_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The focus check limits this to choices the user makes. A selection set in code while
            // the combo box lacks focus does nothing here.
            if (cbNavigation.SelectedIndex >= 0 && cbNavigation.Focused)
            {
                SwitchPanel(cbNavigation.SelectedValue.ToString());
            }
        }

        private bool GoBack()
        {
            // ShowPanel does not push, so going back shrinks the stack. The result tells the key
            // handler whether Backspace was used.
            if (_viewStack.Count > 0)
            {
                ShowPanel(_viewStack.Pop());
                return true;
            }
            return false;
        }

        private void btBack_Click(object sender, EventArgs e)
        {
            GoBack();
        }

        private void SettingsScreen_KeyDown(object sender, KeyEventArgs e)
        {
            // Only the exact combination Alt+Shift passes, so adding Ctrl or pressing either key
            // alone ignores the key.
            if (e.Modifiers != (Keys.Alt | Keys.Shift))
            {
                return;
            }
            string key = null;
            switch (e.KeyCode)
            {
                case Keys.Back:
                    if (GoBack())
                    {
                        e.Handled = true;
                    }
                    return;
                case Keys.A:
                    key = "appliances";
					break;
                case Keys.R:
                    key = "rooms";
					break;
                case Keys.G:
                    key = "groups";
					break;
                case Keys.M:  // Modules
                    key = "modules";
					break;
                case Keys.S:
                    key = "menu";
					break;
                case Keys.T:
                    key = "tariffs";
					break;
                default:
                    return;
            }
            // When the screen is hidden, the main form first switches to the settings screen
            // through its "btSettings" entry, and only then is the panel chosen.
            if (!Visible)
            {
                MainForm.GotoScreen("btSettings");
            }
            SwitchPanel(key);
            e.Handled = true;
        }

        private void Backup()
        {
            // PWBackup.Init runs before its extension, description and file name are read for the
            // dialog.
            PWBackup.Init();
            sfDlg.Title = _T(sfDlg.Title);
            sfDlg.DefaultExt = PWBackup.SYTERIO_FILE_EXTENTION;
            // The filter is the description, a bar, then an asterisk joined to the extension,
            // which is the pattern form Windows Forms expects.
            sfDlg.Filter = string.Format("{0}|*{1}", PWBackup.SYTERIO_FILE_DESCRIPTION, PWBackup.SYTERIO_FILE_EXTENTION);
            sfDlg.FileName = PWBackup.CreateFilename();
            if (sfDlg.ShowDialog() == DialogResult.OK)
            {
                // The popup gets the database path and the chosen file and is shown modally, so
                // Backup returns only after it closes. Cancelling the dialog skips the popup
                // entirely.
                ZenmeVio.Popups.BackupProgressPopup popup = new ZenmeVio.Popups.BackupProgressPopup(
                    PWSettings.DatabasePath,
                    sfDlg.FileName);
                popup.ShowDialog(this);
            }
        }

    }
}
