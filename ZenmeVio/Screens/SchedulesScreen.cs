/*
 * Hosts one schedule panel that fills the area below the inherited top bar, adds it to the tab
 * order on the first Init, and passes hide and exit notifications on to it.
 */
using System.Windows.Forms;
using ZenmeVio.Panels;
using Valnelix.UI.Controls;
namespace ZenmeVio.Screens
{
    public class SchedulesScreen : PWMainPanel
    {
        private System.ComponentModel.IContainer components = null;
        private SchedulePanel schedulePanel1;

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
            this.schedulePanel1 = new SchedulePanel();
            this.pnTop.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnTop
            // 
            this.pnTop.Size = new System.Drawing.Size(902, 25);
            // 
            // lbTopTitle
            // 
            this.lbTopTitle.Size = new System.Drawing.Size(134, 13);
            this.lbTopTitle.Text = "{Switching schedules}";
            // 
            // schedulePanel1
            // 
            this.schedulePanel1.BackColor = System.Drawing.Color.Transparent;
            this.schedulePanel1.Dock = DockStyle.Fill;
            this.schedulePanel1.Font = new System.Drawing.Font(Valnelix.UI.Util.FontName, 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.schedulePanel1.Location = new System.Drawing.Point(0, 25);
            this.schedulePanel1.Margin = new Padding(3, 4, 3, 4);
            this.schedulePanel1.Name = "schedulePanel1";
            this.schedulePanel1.Size = new System.Drawing.Size(902, 589);
            this.schedulePanel1.TabIndex = 3;
            this.schedulePanel1.Title = null;
            // 
            // SchedulesScreen
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.None;
            this.Controls.Add(this.schedulePanel1);
            this.Name = "SchedulesScreen";
            this.Size = new System.Drawing.Size(902, 614);
            this.Controls.SetChildIndex(this.pnTop, 0);
            this.Controls.SetChildIndex(this.schedulePanel1, 0);
            this.pnTop.ResumeLayout(false);
            this.pnTop.PerformLayout();
            this.ResumeLayout(false);
        }

        public SchedulesScreen()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only the first call adds the panel to the tab order, so later Init calls never register
        /// it twice.
        /// </summary>
        public override void Init(bool firsttime)
        {
            if (firsttime)
            {
                GetTabOrder().AddToTabOrder(schedulePanel1);
            }
        }

        public override void OnHide()
        {
            schedulePanel1.OnHide();
        }

        public override void Exit(bool closing)
        {
            schedulePanel1.Exit(closing);
        }
    }
}
