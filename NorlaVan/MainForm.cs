using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Valnelix.IO.Network;
using Valnelix.Util;
using Valnelix.Images;

namespace NorlaVan
{
    public partial class MainForm : Form
    {
        string _currentMCMac = "";

        private enum State
        {
            INIT,
            PORT_SELECT_WAIT,
            GET_NODES_NC,
            GET_NODES_DB,
            GET_NODES_WAIT,
            GET_NODES_INFO
        }

        private State _state;
        PortsForm _portsfrm;

        public MainForm()
        {
            InitializeComponent();
            this.Icon = global::NorlaVan.Properties.Resources.calberix;
            this.Text = "Energymanager Diag";

            this.lvModules.LargeImageList = Valnelix.Images.Util.GetImageList(32);
            this.lvModules.SmallImageList = Valnelix.Images.Util.GetImageList(20);
            this.lvModules.Clear();
            this.lvModules.View = System.Windows.Forms.View.Details;
            this.lvModules.Columns.Add("address", "Address", 140, HorizontalAlignment.Left, null);
            this.lvModules.Columns.Add("type", "Type", 70, HorizontalAlignment.Left, null);
            this.lvModules.Columns.Add("firmware", "Firmware", 70, HorizontalAlignment.Left, null);
            this.lvModules.Columns.Add("clock", "Clock", 70, HorizontalAlignment.Left, null);
            this.lvModules.Columns.Add("usage", "Usage", 70, HorizontalAlignment.Right, null);
            this.lvModules.Columns.Add("lastcontact", "Contact", 70, HorizontalAlignment.Left, null);
            this.lvModules.Columns.Add("logaddress", "Log addr.", 50, HorizontalAlignment.Right, null);
            this.lvModules.Columns.Add("gaina", "GainA", 50, HorizontalAlignment.Right, null);
            this.lvModules.Columns.Add("gainb", "GainB", 50, HorizontalAlignment.Right, null);
            this.lvModules.Columns.Add("offtot", "OffTot", 50, HorizontalAlignment.Right, null);
            this.lvModules.Columns.Add("offnoise", "OffNoise", 50, HorizontalAlignment.Right, null);
            this.lvModules.Columns.Add("action", "State", 50, HorizontalAlignment.Right, null);
            this.lvModules.Columns.Add("features", "Features", 50, HorizontalAlignment.Right, null);
            // The log group is shown only in admin mode, so Retrieve and Erase are out of reach
            // otherwise.
            this.gbLogData.Visible = Valnelix.Settings.PWSettings.AdminMode;

            _state = State.INIT;

        }

        private void btStart_Click(object sender, EventArgs e)
        {
            _state = State.GET_NODES_NC;
        }

        private void cbComPorts_DropDown(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The current network is closed before the selection is checked. An empty selection
        /// therefore leaves no network open.
        /// </summary>
        private void cbComPorts_DropDownClosed(object sender, EventArgs e)
        {
            Core.Init();

            Core.CloseNetwork(_currentMCMac);

            if (cbComPorts.SelectedValue == null) {
                Core._status = "Please select port";
                return;
            }
            // Handles a selected value that is either a Port or a plain key, such as the string
            // keys added in btListPorts_Click.
            if (cbComPorts.SelectedValue is Port) {
                Port port = cbComPorts.SelectedValue as Port;
                _currentMCMac = port.Info.MCMac;
            } else {
                _currentMCMac = cbComPorts.SelectedValue.ToString();
            }
            lvModules.Items.Clear();
            Core.SelectNetwork(_currentMCMac, cbComPorts.SelectedText);
            // List NC is enabled only when the selected network's stack came up.
            btListNC.Enabled = Core._ionetw.StackIsUp;

        }
        private string _lastStatus = "";
        /// <summary>
        /// Adds an entry only when the text changes. The newest entry goes at index 0, and only the
        /// 50 newest are kept.
        /// </summary>
        private void tmStatus_Tick(object sender, EventArgs e)
        {
            // Prefixes the status with the open network's MacId hex string minus its first ten
            // characters. The prefix is left out when no network is open.
            string newStatus = string.Format("{0}{1}",Core._ionetw == null?"": string.Format("{0}: ", PWBin.UInt64ToHexString(Core._ionetw.MacId).Substring(10)),Core._status);
            if (_lastStatus == newStatus)
            {
                return;
            }
            _lastStatus = newStatus;
            cbStatusMessages.Items.Insert(0, new PWItem(DateTime.Now, newStatus));
            while (cbStatusMessages.Items.Count > 50)
            {
                cbStatusMessages.Items.RemoveAt(cbStatusMessages.Items.Count -1);
            }
            cbStatusMessages.SelectedIndex = 0;
            lbParts.Text = Core._partcnt;
        }

        /// <summary>
        /// Polled every 500 ms. The timer is stopped while one tick runs and restarted in the
        /// finally block, so a slow or throwing step never overlaps the next tick and never halts
        /// polling.
        /// </summary>
        private void tmState_Tick(object sender, EventArgs e)
        {
            tmState.Stop();

            // Modules queued by other code are added to the list view here, on the UI thread,
            // before the state step runs.
            while (Module.UpdateList.Count > 0)
            {
                Module m = Module.UpdateList.Dequeue();
                m.AddToListView(lvModules);
            }


            try
            {
                switch (_state)
                {

                    case State.GET_NODES_NC:

                        Core.StartNodeListThread();

                        _state = State.GET_NODES_WAIT;
                        break;

                    // The database read has already run in btListDB_Click, so this only moves on
                    // to the shared wait step.
                    case State.GET_NODES_DB:

                        _state = State.GET_NODES_WAIT;
                        break;

                    // Waits until the node-list thread has finished. The info thread is started
                    // only if it is not already running.
                    case State.GET_NODES_WAIT:

                        if (!Core._readNodeListThreadIsRunning)
                        {
                            if (!Core._getNodeInfoThreadIsRunning)
                            {
                                Core.StartNodeInfoThread();
                            }
                            _state = State.GET_NODES_INFO;
                        }
                        break;

                    // Nothing happens here or in INIT. The machine stays idle until a button sets
                    // a new state.
                    case State.GET_NODES_INFO:

                        break;
                }
            }
            catch (Exception )
            {
            }
            finally
            {
                tmState.Start();
            }
        }

        private void lvModules_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (lvModules.SelectedItems.Count > 0)
            {
                Module m = Module.Get(lvModules.SelectedItems[0].Name);
                if (m != null)
                {
                    Cmd.RequestModuleInfo(m);
                }
            }
        }

        private Pen borderPen = new Pen(Color.FromArgb(255, 0, 0, 0));
        private void panel3_Paint(object sender, PaintEventArgs e)
        {

            Graphics g = e.Graphics;
            // Uses the form's ClientRectangle, not the panel's, so the line spans the form's width
            // at the panel's top edge.
            Rectangle rect = this.ClientRectangle;

            rect.Width -= 1;
            rect.Height -= 1;

            g.DrawLine(borderPen, new Point(rect.Left, rect.Top), new Point(rect.Right, rect.Top));
        }

        private void OpenScanForm()
        {
            Core.Init();

            if (_portsfrm == null || _portsfrm.IsDisposed)
            {
                _portsfrm = new PortsForm();
            }

            _portsfrm.Show();
        }

        /// <summary>
        /// Keeps one LogDump window per module name and brings an open one to the front instead of
        /// creating another.
        /// </summary>
        private void btRetrieve_Click(object sender, EventArgs e)
        {
            Core.Init();
            List<Module> selection = GetSelectedModules();
            LogDump ldwin;
            foreach (Module m in selection)
            {
                if (!_logwindows.TryGetValue(m.Name, out ldwin))
                {
                    ldwin = new LogDump(m);
                    _logwindows[m.Name] = ldwin;
                    ldwin.FormClosed += new FormClosedEventHandler(ldwin_FormClosed);
                }
                ldwin.Show(this);
                ldwin.BringToFront();
            }
        }

        Dictionary<string, LogDump> _logwindows = new Dictionary<string, LogDump>();

        /// <summary>
        /// Drops the closed window from the map, so the next Retrieve for that module creates a
        /// fresh window.
        /// </summary>
        void ldwin_FormClosed(object sender, FormClosedEventArgs e)
        {
            LogDump ldwin = sender as LogDump;
            _logwindows.Remove(ldwin.Module.Name);

        }

        private void btListPorts_Click(object sender, EventArgs e)
        {
            OpenScanForm();
            cbComPorts.Items.Clear();

            // An index of -1 clears the selection before the list is refilled.
            int oldIndex = -1;

            Core._status = string.Format("{0} ports found.", cbComPorts.Items.Count);
            cbComPorts.SelectedIndex = oldIndex;

            this.UseWaitCursor = true;
            lvModules.Items.Clear();
            // Returning to INIT stops the state machine from working on the previous network's
            // list.
            _state = State.INIT;

            foreach (KeyValuePair<string, PWNetworkInterface> kvp in Core.scanPorts()) {
                cbComPorts.Items.Add(new PWItem(kvp.Key, string.Format("{0}:{1}", PWBin.UInt64ToHexString(kvp.Value.MacId).Substring(10), kvp.Key)));
            }

            this.UseWaitCursor = false;

            Core._status = string.Format("{0} ports found.", cbComPorts.Items.Count);

        }


        private void MainForm_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Skips list items whose name no longer resolves through Module.Get. With nothing
        /// selected, the callers do nothing.
        /// </summary>
        private List<Module> GetSelectedModules()
        {
            List<Module> selection = new List<Module>();
            foreach (ListViewItem lvi in lvModules.SelectedItems)
            {
                Module m = Module.Get(lvi.Name);
                if (m != null)
                {
                    selection.Add(m);
                }
            }

            return selection;
        }

        private void btSwitchOn_Click(object sender, EventArgs e)
        {
            List<Module> selection = GetSelectedModules();
            foreach (Module m in selection)
            {
                Cmd.SwitchModule(m, true, 2);
            }
        }

        private void btSwitchOff_Click(object sender, EventArgs e)
        {
            List<Module> selection = GetSelectedModules();
            foreach (Module m in selection)
            {
                Cmd.SwitchModule(m, false, 2);
            }
        }

        private void btResetGo_Click(object sender, EventArgs e)
        {
            List<Module> selection = GetSelectedModules();
            // The spinner limits this to 1–255, starting at 30 and stepping by 10.
            int resettime = (int)udResetDelay.Value;
            foreach (Module m in selection)
            {
                Core.ResetModule(m, resettime);
            }
        }

        private void btListDB_Click(object sender, EventArgs e)
        {
            Core.ReadNodeListFromdatabase();
            _state = State.GET_NODES_DB;
        }

        private void bt_eraselog_Click(object sender, EventArgs e)
        {
            // Nothing is erased unless the user answers Yes.
            if (System.Windows.Forms.MessageBox.Show("This will erase all log data on the selected module(s) and cannot be undone!\nAre you sure?", "Warning", System.Windows.Forms.MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes) {
                return;
            }
            List<Module> selection = GetSelectedModules();
            foreach (Module m in selection)
            {
                Cmd.EraseModuleLog(m, 2);
            }
        }

        private void lvModules_SelectedIndexChanged(object sender, EventArgs e)
        {
            List<Module> selection = GetSelectedModules();
            if (selection.Count > 0) {
                Module m = selection[0];
            }
        }
    }
}
