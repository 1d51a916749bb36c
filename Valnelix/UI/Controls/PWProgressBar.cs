using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Valnelix.Util;

namespace Valnelix.UI.Controls {
	public partial class PWProgressBar : PWUserControl, IPWPercentageIndicator {
		public delegate void SetPercentageHandler(int pct);
		private Timer _timer;
		private int _steps = 10;

		public PWProgressBar() {
			InitializeComponent();
		} // end constructor

		#region properties

		[Category("Indicator")]
		[DefaultValue(null)]
		[Description("The image displayed as the indicator")]
		public Image Indicator {
			get {
				return indicatorImage;
			}
			set {
				indicatorImage = value;
			} // end set
		}

		[Category("Indicator")]
		[Description("Initial percentage of progress")]
		[DefaultValue(typeof(int), "33")]
		public int Percentage {
			get {
				return this.percentage;
			}
			set {
				this.SetPercentage(value);
			}
		}

		#endregion properties

		#region IPWPercentageIndicator members

		public int GetPercentage() {
			return Percentage;
		} // end getter

		public void SetPercentage(int pct) {
			// Calls from worker threads are marshalled to the UI thread.
			if(InvokeRequired) {
				SetPercentageHandler d = new SetPercentageHandler(SetPercentage);
				this.Invoke(d, new object[] { pct });
			} else {
				// Clamped to 0..100, so 150 becomes 100 and -5 becomes 0.
				percentage = System.Math.Min(100, System.Math.Max(0, pct));
				Invalidate();
			}
		} // end setter

		#endregion IPWPercentageIndicator members

		#region members

		protected override void OnPaint(PaintEventArgs pe) {
			if(this.indicatorImage == null) {
				return;
			}
			Graphics g = pe.Graphics;
			g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
			g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;

			int w, h, posx;
			w = this.ClientRectangle.Width;
			h = this.ClientRectangle.Height;
			// With Width 388 and 33%, posx = 388*67/100 = 259. The image is shifted left 259 px,
			// leaving 129 px visible. The clipped redraw restores its left 3 px, and nothing at
			// 0%.
			posx = Width * (100 - percentage) / 100;
			g.DrawImage(indicatorImage, -posx, 0, w, h);
			g.Clip = new Region(new Rectangle(0, 0, System.Math.Min(3, w - posx), h));
			g.DrawImage(indicatorImage, 0, 0, w, h);
		}

		public bool AutoProgress {
			get {
				return _timer != null;
			}
			// Setting false does nothing. Once created, the timer stays and keeps AutoProgress
			// true.
			set {
				if(value == true) {
					if(_timer == null) {
						_timer = new Timer();
						_timer.Interval = 500;
						_timer.Tick += new System.EventHandler(_timer_Tick);
						_timer.Enabled = false;
					} else {
						Stop();
					}
				}
			}
		}

		public void Start() {
			if(AutoProgress == true) {
				Stop();
				_timer.Enabled = true;
				_timer.Start();
			}
		}

		/// <summary>
		/// Enables auto mode. For example, Start(0, 200, 10) reaches 100 after 10 ticks, about 2 s,
		/// and then stops.
		/// </summary>
		public void Start(int pct, int intv, int step) {
			AutoProgress = true;
			Percentage = pct;
			Steps = step;
			_timer.Interval = intv;
			_timer.Enabled = true;
			_timer.Start();
		}

		public void Stop() {
			if(AutoProgress == true) {
				_timer.Enabled = false;
				_timer.Stop();
			}
		}

		public void _timer_Tick(object sender, System.EventArgs e) {
			// Steps reads 0 unless auto mode is on.
			Percentage = System.Math.Min(Percentage + Steps, 100);
			if(Percentage == 100) {
				Stop();
			}
		}

		public int Interval {
			get {
				if(!AutoProgress) {
					return 0;
				}
				return _timer.Interval;
			}
			set {
				if(AutoProgress) {
					_timer.Interval = value;
				}
			}
		}

		public int Steps {
			get {
				if(!AutoProgress) {
					return 0;
				}
				return _steps;
			}
			set {
				_steps = value;
			}
		}
		#endregion members

		protected System.Drawing.Image indicatorImage;
		private int percentage = 0;
	} // end class
} // end namespace
