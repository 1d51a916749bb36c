using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace NorlaVan
{
    /// <summary>
    /// Shows the flash log of one module. Start queues the module for the log thread, which reads
    /// one log block per pass from the given block on; the entries are listed as they arrive.
    /// Closing the window takes the module out of the log queue.
    /// </summary>
    class LogDump : Form
    {
        private System.ComponentModel.IContainer components;

        private Panel panel1;
        private Label label1;
        private NumericUpDown udStart;
        private Label label2;
        private NumericUpDown udCount;
        private Button btStart;
        private ListView lvLog;
        private Timer tmRefresh;

        internal Module Module;

        internal LogDump(Module mod)
        {
            Module = mod;
            InitializeComponent();
            this.Icon = Properties.Resources.calberix;
            this.Text = string.Format("Log {0}", mod.Name);

            lvLog.View = View.Details;
            lvLog.Columns.Add("block", "Block", 60, HorizontalAlignment.Right, null);
            lvLog.Columns.Add("address", "Address", 70, HorizontalAlignment.Right, null);
            lvLog.Columns.Add("timestamp", "Date", 130, HorizontalAlignment.Left, null);
            lvLog.Columns.Add("value", "Value", 100, HorizontalAlignment.Right, null);
            lvLog.Columns.Add("suspicious", "", 30, HorizontalAlignment.Left, null);

            // The last ten blocks up to the module's current log address.
            udStart.Value = Math.Max(0, mod.LogIndex - 9);
        }

        private void btStart_Click(object sender, EventArgs e)
        {
            // Each press passes the current start block and count; the count field never goes
            // below 1.
            Core.AddLogModule(Module, (int)udStart.Value, (int)udCount.Value);
            Core.StartNodeLogThread();
        }

        /// <summary>
        /// Lists the entries the log thread has received for the module since the last tick.
        /// </summary>
        private void tmRefresh_Tick(object sender, EventArgs e)
        {
            // Takes every batch queued since the last tick, not just one, so the list keeps up
            // with the log thread.
            while (true)
            {
                List<LogEntry> entries;
                // The lock covers only the dequeue. The list items are added outside it, so the
                // log thread is not held up by the UI.
                lock (Module.ReceivedLogEntries)
                {
                    if (Module.ReceivedLogEntries.Count == 0)
                        return;
                    entries = Module.ReceivedLogEntries.Dequeue();
                }
                foreach (LogEntry entry in entries)
                {
                    ListViewItem item = lvLog.Items.Add(entry.blocknr.ToString());
                    // The address is shown as six hex digits; for example, 0x1F40 shows as 001F40.
                    item.SubItems.Add(string.Format("{0:X6}", entry.address));
                    // DateTime.MinValue stands for an entry without a time and shows as an empty
                    // cell.
                    item.SubItems.Add(entry.timestamp == DateTime.MinValue ? "" : entry.timestamp.ToString("yyyy-MM-dd HH:mm"));
                    item.SubItems.Add(entry.Text);
                    // A "?" marks an entry flagged as suspicious.
                    item.SubItems.Add(entry.suspicious ? "?" : "");
                }
            }
        }

        private void LogDump_FormClosed(object sender, FormClosedEventArgs e)
        {
            // A start of -1 with a count of 0 takes the module out of the log queue.
            Core.AddLogModule(Module, -1, 0);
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
            this.panel1 = new System.Windows.Forms.Panel();
            this.label1 = new System.Windows.Forms.Label();
            this.udStart = new System.Windows.Forms.NumericUpDown();
            this.label2 = new System.Windows.Forms.Label();
            this.udCount = new System.Windows.Forms.NumericUpDown();
            this.btStart = new System.Windows.Forms.Button();
            this.lvLog = new System.Windows.Forms.ListView();
            this.tmRefresh = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.udStart)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.udCount)).BeginInit();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.udStart);
            this.panel1.Controls.Add(this.label2);
            this.panel1.Controls.Add(this.udCount);
            this.panel1.Controls.Add(this.btStart);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(420, 36);
            this.panel1.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(3, 12);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(34, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Block";
            // 
            // udStart
            // 
            this.udStart.Location = new System.Drawing.Point(43, 9);
            this.udStart.Maximum = new decimal(new int[] { 16383, 0, 0, 0 });
            this.udStart.Name = "udStart";
            this.udStart.Size = new System.Drawing.Size(60, 20);
            this.udStart.TabIndex = 1;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(113, 12);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(35, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "Count";
            // 
            // udCount
            // 
            this.udCount.Location = new System.Drawing.Point(154, 9);
            this.udCount.Maximum = new decimal(new int[] { 16383, 0, 0, 0 });
            this.udCount.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.udCount.Name = "udCount";
            this.udCount.Size = new System.Drawing.Size(60, 20);
            this.udCount.TabIndex = 3;
            this.udCount.Value = new decimal(new int[] { 10, 0, 0, 0 });
            // 
            // btStart
            // 
            this.btStart.Location = new System.Drawing.Point(224, 8);
            this.btStart.Name = "btStart";
            this.btStart.Size = new System.Drawing.Size(60, 21);
            this.btStart.TabIndex = 4;
            this.btStart.Text = "Retrieve";
            this.btStart.UseVisualStyleBackColor = true;
            this.btStart.Click += new System.EventHandler(this.btStart_Click);
            // 
            // lvLog
            // 
            this.lvLog.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lvLog.FullRowSelect = true;
            this.lvLog.Location = new System.Drawing.Point(0, 36);
            this.lvLog.Name = "lvLog";
            this.lvLog.Size = new System.Drawing.Size(420, 264);
            this.lvLog.TabIndex = 1;
            this.lvLog.UseCompatibleStateImageBehavior = false;
            // 
            // tmRefresh
            // 
            this.tmRefresh.Enabled = true;
            this.tmRefresh.Interval = 500;
            this.tmRefresh.Tick += new System.EventHandler(this.tmRefresh_Tick);
            // 
            // LogDump
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(420, 300);
            this.Controls.Add(this.lvLog);
            this.Controls.Add(this.panel1);
            this.Name = "LogDump";
            this.Text = "Log";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.LogDump_FormClosed);
            ((System.ComponentModel.ISupportInitialize)(this.udStart)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.udCount)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
