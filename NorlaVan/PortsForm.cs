using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace NorlaVan
{
    /// <summary>
    /// Lets the user pick a gateway or serial port. The choice is left in _selectedPort when the
    /// form closes.
    /// </summary>
    class PortsForm : Form
    {
        private System.ComponentModel.IContainer components;

        private Panel panel1;
        private Button btOk;
        private Valnelix.UI.Controls.PWListView lvPorts;
        private Panel panel2;
        private Timer tmRefresh;
        
        /// <summary>
        /// Stays null when the form closes without a double-click on a row.
        /// </summary>
        internal static Port _selectedPort = null;


        internal PortsForm()
        {
            InitializeComponent();
            // The field is static, so it would still hold the choice of an earlier form. A new
            // form starts with no selection.
            _selectedPort = null;
            this.Icon = Properties.Resources.calberix;

            // Large and small icons for the port rows.
            lvPorts.LargeImageList = Valnelix.Images.Util.GetImageList(32);
            lvPorts.SmallImageList = Valnelix.Images.Util.GetImageList(20);

            // Clear also removes any columns, so the column set below is the only one.
            lvPorts.Clear();

            // The details view is what shows the columns added below.
            lvPorts.View = View.Details;
            lvPorts.Columns.Add("name", "Name", 140, HorizontalAlignment.Left, null);
            lvPorts.Columns.Add("type", "Type", 70, HorizontalAlignment.Left, null);
            lvPorts.Columns.Add("host", "Host", 70, HorizontalAlignment.Left, null);
            lvPorts.Columns.Add("address", "Address", 70, HorizontalAlignment.Left, null);
            lvPorts.Columns.Add("device", "Device", 70, HorizontalAlignment.Left, null);
            lvPorts.Columns.Add("mc", "MC", 100, HorizontalAlignment.Left, null);
            lvPorts.Columns.Add("nc", "NC", 100, HorizontalAlignment.Left, null);
            lvPorts.Columns.Add("status", "Status", 70, HorizontalAlignment.Left, null);
        }

        /// <summary>
        /// Lists gateways from the database first, then the serial ports reported as working.
        /// Port.Get reuses an existing Port for a name, so repeated reloads do not create a second
        /// instance.
        /// </summary>
        private void Reload()
        {
            Dictionary<string, Valnelix.IO.Remote.StretchInfo> dict = new Dictionary<string, Valnelix.IO.Remote.StretchInfo>();

            // Gateways come first, then serial ports. Each reload calls AddToListView again for
            // every port.
            List<string> list = Core.ReadGatewaysFromdatabase();
            foreach (string gwname in list)
            {
                Port port = Port.Get(gwname);
                if (port == null)
                    port = new Port(gwname);
                port.AddToListView(lvPorts);
            }

            List<string> ViaList = Valnelix.Util.VcpInfo.GetWorkingPortNames();
            foreach (string vianame in ViaList)
            {
                Port port = Port.Get(vianame);
                if (port == null)
                    port = new Port(vianame);
                port.AddToListView(lvPorts);
            }
        }

        /// <summary>
        /// The timer reloads every 5 s while the form is open, so ports that appear later get
        /// listed.
        /// </summary>
        private void tmRefresh_Tick(object sender, EventArgs e)
        {
            Reload();
        }

        private void PortsForm_Load(object sender, EventArgs e)
        {
            // Fills the list when the form opens, because the timer's first tick comes only after
            // 5 s.
            Reload();
        }

        private void lvPorts_DoubleClick(object sender, EventArgs e)
        {
            // A double-click with no row selected does nothing and keeps the form open.
            if (lvPorts.SelectedItems.Count < 1) return;
            // Row tags hold the Port objects added by AddToListView.
            _selectedPort = (Port)lvPorts.SelectedItems[0].Tag;
            // The selection is set before closing, so the caller can read _selectedPort once the
            // form is gone.
            this.Close();
        }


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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PortsForm));
            this.panel1 = new System.Windows.Forms.Panel();
            this.btOk = new System.Windows.Forms.Button();
            this.lvPorts = new Valnelix.UI.Controls.PWListView();
            this.panel2 = new System.Windows.Forms.Panel();
            this.tmRefresh = new System.Windows.Forms.Timer(this.components);
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.btOk);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 222);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(547, 36);
            this.panel1.TabIndex = 0;
            // 
            // btOk
            // 
            this.btOk.Location = new System.Drawing.Point(489, 12);
            this.btOk.Name = "btOk";
            this.btOk.Size = new System.Drawing.Size(55, 21);
            this.btOk.TabIndex = 0;
            this.btOk.Text = "OK";
            this.btOk.UseVisualStyleBackColor = true;
            // 
            // lvPorts
            // 
            this.lvPorts.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lvPorts.Location = new System.Drawing.Point(0, 36);
            this.lvPorts.Name = "lvPorts";
            this.lvPorts.Size = new System.Drawing.Size(547, 186);
            this.lvPorts.SortColumn = 0;
            this.lvPorts.TabIndex = 1;
            this.lvPorts.UseCompatibleStateImageBehavior = false;
            this.lvPorts.DoubleClick += new System.EventHandler(this.lvPorts_DoubleClick);
            // 
            // panel2
            // 
            this.panel2.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel2.Location = new System.Drawing.Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(547, 36);
            this.panel2.TabIndex = 2;
            // 
            // tmRefresh
            // 
            this.tmRefresh.Enabled = true;
            this.tmRefresh.Interval = 5000;
            this.tmRefresh.Tick += new System.EventHandler(this.tmRefresh_Tick);
            // 
            // PortsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(547, 258);
            this.Controls.Add(this.lvPorts);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "PortsForm";
            this.Text = "Ports";
            this.Load += new System.EventHandler(this.PortsForm_Load);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
