using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace Valnelix.UI.Forms
{
	/// <summary>
	/// Borderless popup with a double border, a title, a close button, Escape to close, an optional
	/// resize grip and a read-only mode.
	/// </summary>
	public class PWPopupFrm : PWForm
	{
		private IContainer components;
		/// <summary>
		/// Shared by all popups: a popup is added when shown and removed when hidden, so
		/// IsAnyActive is true while any popup is visible.
		/// </summary>
		private static System.Collections.Generic.List<PWForm> _popupStack = new System.Collections.Generic.List<PWForm>();
		private Pen borderPen = new Pen(Color.FromArgb(0xFF,0x1A,0x48,0x6A));

		[Description("Raised when the popup becomes visible."), Category("Action")]
		public event EventHandler BecomesVisable;

		protected bool _IsSizable = false;
		protected Image borderImage = null;
		protected Valnelix.UI.Controls.PWPanel pnMain;
		protected System.Windows.Forms.Label _lbTitle;
		protected Valnelix.UI.Controls.PWButtonBar bbTop;
		protected Valnelix.UI.Controls.PWImageControl btClose;
		private Valnelix.UI.Controls.PWImageControl btResize;
		protected Valnelix.UI.Controls.PWPanel bbBottom;
		private System.Windows.Forms.Timer tmInit;

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

        public static bool IsAnyActive
        {
            get
            {
                return _popupStack.Count > 0;
            }
        }
        public bool ReadOnly { get; set; }
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            this.pnMain = new Valnelix.UI.Controls.PWPanel();
            this._lbTitle = new System.Windows.Forms.Label();
            this.bbTop = new Valnelix.UI.Controls.PWButtonBar();
            this.btClose = new Valnelix.UI.Controls.PWImageControl();
            this.bbBottom = new Valnelix.UI.Controls.PWPanel();
            this.btResize = new Valnelix.UI.Controls.PWImageControl();
            this.tmInit = new System.Windows.Forms.Timer(this.components);
            this.bbBottom.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnMain
            // 
            this.pnMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnMain.Location = new System.Drawing.Point(2, 27);
            this.pnMain.Name = "pnMain";
            this.pnMain.Size = new System.Drawing.Size(378, 98);
            this.pnMain.TabIndex = 30;
            // 
            // _lbTitle
            // 
            this._lbTitle.AutoSize = true;
            this._lbTitle.Font = new System.Drawing.Font(Util.FontName, 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._lbTitle.Location = new System.Drawing.Point(7, 2);
            this._lbTitle.Margin = new System.Windows.Forms.Padding(0);
            this._lbTitle.Name = "_lbTitle";
            this._lbTitle.Size = new System.Drawing.Size(58, 19);
            this._lbTitle.TabIndex = 14;
            this._lbTitle.Text = "Detail";
            // 
            // bbTop
            // 
            this.bbTop.BackColor = System.Drawing.Color.Transparent;
            this.bbTop.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.bbTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.bbTop.Font = new System.Drawing.Font(Util.FontName, 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bbTop.Location = new System.Drawing.Point(2, 2);
            this.bbTop.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.bbTop.Name = "bbTop";
            this.bbTop.Size = new System.Drawing.Size(378, 25);
            this.bbTop.TabIndex = 28;
            this.bbTop.SizeChanged += new System.EventHandler(bbTop_SizeChanged);
            // 
            // btClose
            // 
            this.btClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btClose.BackColor = System.Drawing.Color.Transparent;
            this.btClose.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btClose.Font = new System.Drawing.Font(Util.FontName, 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btClose.ForeColor = System.Drawing.Color.White;
            this.btClose.Image = Images.bt_close_13;
            this.btClose.ImageInflation = 0;
            this.btClose.ImageOnControl = System.Windows.Forms.ImageLayout.Center;
            this.btClose.Location = new System.Drawing.Point(369, 0);
            this.btClose.Name = "btClose";
            this.btClose.Size = new System.Drawing.Size(13, 13);
            this.btClose.StatusLocation = new System.Drawing.Point(0, 0);
            this.btClose.StatusSize = 0;
            this.btClose.TabIndex = 19;
            this.btClose.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.btClose.TextTop = 18;
            this.btClose.Title = null;
            this.btClose.Click += new System.EventHandler(this.btClose_Click);
            // 
            // bbBottom
            // 
            this.bbBottom.BackgroundImage = global::Valnelix.UI.Properties.Resources.popup_bottom_bg1;
            this.bbBottom.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.bbBottom.Controls.Add(this.btResize);
            this.bbBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.bbBottom.Location = new System.Drawing.Point(2, 125);
            this.bbBottom.Name = "bbBottom";
            this.bbBottom.Size = new System.Drawing.Size(378, 11);
            this.bbBottom.TabIndex = 31;
            // 
            // btResize
            // 
            this.btResize.BackColor = System.Drawing.Color.Transparent;
            this.btResize.Cursor = System.Windows.Forms.Cursors.SizeNWSE;
            this.btResize.Dock = System.Windows.Forms.DockStyle.Right;
            this.btResize.Font = Util.Font;
            this.btResize.ForeColor = System.Drawing.Color.White;
            this.btResize.Image = global::Valnelix.UI.Properties.Resources.resize11;
            this.btResize.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.btResize.Location = new System.Drawing.Point(366, 0);
            this.btResize.Name = "btResize";
            this.btResize.Size = new System.Drawing.Size(12, 11);
            this.btResize.StatusLocation = new System.Drawing.Point(0, 0);
            this.btResize.StatusSize = 0;
            this.btResize.TabIndex = 31;
            this.btResize.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.btResize.TextTop = 12;
            this.btResize.Title = null;
            this.btResize.Visible = false;
            this.btResize.Click += new System.EventHandler(this.btResize_Click);
            this.btResize.MouseDown += new System.Windows.Forms.MouseEventHandler(this.btResize_MouseDown);
            this.btResize.MouseMove += new System.Windows.Forms.MouseEventHandler(this.btResize_MouseMove);
            // 
            // tmInit
            // 
            this.tmInit.Interval = 500;
            this.tmInit.Tick += new System.EventHandler(this.tmInit_Tick);
            // 
            // PWPopupFrm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(226)))), ((int)(((byte)(229)))), ((int)(((byte)(237)))));
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.ClientSize = new System.Drawing.Size(382, 138);
            this.Controls.Add(this.pnMain);
            this.Controls.Add(this.btClose);
            this.Controls.Add(this.bbTop);
            this.Controls.Add(this._lbTitle);
            this.Controls.Add(this.bbBottom);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "PWPopupFrm";
            this.Padding = new System.Windows.Forms.Padding(2);
            this.Text = "{Valnelix Message}";
            this.VisibleChanged += new System.EventHandler(this.PwPopupFrm_VisibleChanged);
            this.Resize += new System.EventHandler(this.PWPopupFrm_Resize);
            this.bbBottom.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
		}

		[Description("Whether the form is resizable by the user."), Category("Settings")]
		public bool IsSizable
		{
			get { return _IsSizable; }
			set
			{
				_IsSizable = value;
				// The grip is hidden by default and is the only way the user can resize this
				// borderless form.
				this.btResize.Visible = value;
			}
		}
	
		public PWPopupFrm()
		{
			InitializeComponent();
			Icon = Calberix.calberix;
			BackColor = System.Drawing.ColorTranslator.FromHtml("#F1EEE9");
            HookKeyPressEvent(this);

		}
        /// <summary>
        /// Hooks only the controls that exist at construction; controls added later do not close
        /// the popup on Escape.
        /// </summary>
        private void HookKeyPressEvent(Control control)
        {
            foreach (Control ctrl in control.Controls)
            {
                ctrl.KeyPress += new KeyPressEventHandler(PwPopupFrm_KeyPress);
                HookKeyPressEvent(ctrl);
            }
        }

        private void PwPopupFrm_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.Handled) return;
            switch ((int)e.KeyChar)
            {
                // 27 is the Escape character.
                case 27:
                    this.Close();
                    break;
 

            }
        }

		protected override void OnPaint(PaintEventArgs e)
		{
			// DRAW EXTRA BORDER
			Graphics g = e.Graphics;

			// draw border line
			Rectangle rc = this.ClientRectangle;
			// DrawRectangle covers Width+1 pixels, so shrinking by one keeps the edge inside; with
			// the 382x138 client the outer frame spans 0..381 by 0..137 and the inner 1..380 by
			// 1..136, filling the 2-pixel padding.
			rc.Width -= 1;
			rc.Height -= 1;
			g.DrawRectangle(borderPen,rc);
			rc.Inflate(-1,-1);
			g.DrawRectangle(borderPen,rc);

			if(this.Text != "")
			{
				SolidBrush bodyBrush = new SolidBrush(ForeColor);
				Font f = new Font(Util.FontName, 13);
				g.DrawString(this.Text,f,bodyBrush,Padding.Left, Padding.Top);
			}
		}

		public void btClose_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		private void bbTop_SizeChanged(object sender, System.EventArgs e)
		{
			btClose.Top = 2;
			// Keeps the close button at the right: with bbTop 378 wide, Left is 378 - 11 = 367.
			btClose.Left = bbTop.Width - (btClose.Width-2);
		}

		private void PwPopupFrm_VisibleChanged(object sender, System.EventArgs e)
		{
			if(this.Visible)
			{
				// The check keeps one entry per popup when it is shown more than once.
				if(!_popupStack.Contains(this))
				{
					_popupStack.Add(this);
				}

				if(this.Text == "")
				{
					_lbTitle.Visible = false;
				}
				else
				{
					_lbTitle.Text = this.Text;
				}
				

				// signal popup becomes visible
				if(BecomesVisable != null)
				{
					BecomesVisable(this, e);
				}

				// bring on screen
				this.BringToFront();
			
				// start timer to set focus on the first control in tab order
				tmInit.Start();
			}
			else
			{
				tmInit.Stop();
				_popupStack.Remove(this);
			}
		}

		private void btResize_Click(object sender, System.EventArgs e)
		{
		
		}

		private Point _dragPosition;
		private Size _frmSize;

		private void btResize_MouseDown(object sender, MouseEventArgs e)
		{
			if (e.Button != System.Windows.Forms.MouseButtons.Left)
				return;
			Control ctrl = (Control)sender;
			// Screen coordinates are used because the grip moves with the form while it grows.
			_dragPosition = ctrl.PointToScreen(e.Location);
			_frmSize = this.FindForm().Size;

		}
		private void btResize_MouseMove(object sender, MouseEventArgs e)
		{
			if (e.Button != System.Windows.Forms.MouseButtons.Left)
				return;
			Point p1 = ((Control)sender).PointToScreen(e.Location);
			Form objForm = this.FindForm();

			Point p2 = p1;
			p2.Offset(-_dragPosition.X, -_dragPosition.Y);
			// New size is the start size plus pointer travel: 382x138 dragged by (40, 10) gives
			// 422x148. Size is set only when it changes.
			Size s = new Size(_frmSize.Width + p2.X, _frmSize.Height + p2.Y);
			if (!s.Equals(objForm.Size))
			{
				objForm.Size = s;
				objForm.Refresh();
			}
		}

		private void PWPopupFrm_Resize(object sender, EventArgs e)
		{
			if (btResize == null)
				return;
			Form frm = this.FindForm();
			// The grip is disabled while the window is maximized.
			if(frm != null)
				btResize.Enabled = frm.WindowState != FormWindowState.Maximized;
		}

		// timer to set default focus
		private int _tickCnt;
		private int _lastQueueCnt;
		private int _newQueueCnt;
		private int _maxLength;
		private void tmInit_Tick(object sender, EventArgs e)
		{
			tmInit.Stop();
			Control c = GetTabOrder().FirstInTabOrder;
			if(c != null)
			{
				c.Focus();	
			}
		}


		/// <summary>
		/// Sets all controls with exception of pwImageButtons (eg calendar) to ReadOnly;
		/// </summary>
		public virtual void SetToReadOnly()
		{
            // Leaves ListViews, image controls under 30 px wide and the control named btCancel
            // enabled, so the popup can still be dismissed.
            ReadOnly = true;
            System.Collections.Generic.IList<Control> controls = GetTabOrder().GetControls();
            foreach (Control c in controls)
            {
                if(c is ListView)
                    continue;
                if (c is Controls.PWImageControl && c.Width < 30)
                    continue;
                if (c.Name == "btCancel")
                    continue;
                c.Enabled = false;
            }
            SetReadOnly(this);
		}
        /// <summary>
        /// Sets ReadOnlyPopups on object list and level tree views without recursing into them; all
        /// other controls are searched recursively.
        /// </summary>
        public void SetReadOnly(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                if (c is Special.PWObjectListView)
                    (c as Special.PWObjectListView).ReadOnlyPopups = true;
                else
                    if (c is Special.PWLevelTreeView)
                        (c as Special.PWLevelTreeView).ReadOnlyPopups = true;
                    else
                    {
                        SetReadOnly(c);
                    }
            }
        }

	}
}
