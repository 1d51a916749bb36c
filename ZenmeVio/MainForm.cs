using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Valnelix.Core;
using Valnelix.PWChart;
using Valnelix.Settings;
using Valnelix.UI;
using Valnelix.UI.Controls;
using Valnelix.UI.Forms;
using Valnelix.Dal;
using ZenmeVio.Screens;
using ZenmeVio.Wizards;

namespace ZenmeVio
{
	/// <summary>
	/// The main window: the top bar, the screens (reports, schedules, settings) of which one shows
	/// at a time, chosen by the name of the screen button that was pressed, and the bottom bar.
	/// Closing goes through the process register: the close button writes a stop request, and the
	/// heartbeat timer closes the window when it finds one.
	/// </summary>
	public partial class MainForm : PWForm
	{
		private static MainForm _instance;
		private Dictionary<string, PWUserControl> _screens = new Dictionary<string, PWUserControl>();
		private PWUserControl _activeScreen;
		private System.Drawing.Pen borderPen = new Pen(Color.FromArgb(255, 26, 72, 106));

		public static MainForm Instance
		{
			get { return _instance; }
		}

		public MainForm()
		{
			_instance = this;
			// Translation first: the screens made in InitializeComponent translate their lists.
			Valnelix.UI.Util.Init(this);
			InitializeComponent();
			this.Icon = Calberix.calberix;
			PWGraph.TranslateText -= PWTranslate.T;
			PWGraph.TranslateText += PWTranslate.T;

			_screens.Add("btReports", this.pnReports);
			_screens.Add("btSchedules", this.scSchedules);
			_screens.Add("btSettings", this.scSettings);
			this.tbTop.ButtonPressed += new EventHandler(ScreenButton_Pressed);
			this.tbBottom.ButtonPressed += new EventHandler(ScreenButton_Pressed);
		}

		private void MainForm_Load(object sender, EventArgs e)
		{
			// The heartbeat runs before the reports show: on a new database they send the user
			// on to the personal info, which asks for it in a message box.
			tmHeartBeat.Start();
			// The splash's message loop ends before the window shows: under Mono it would take
			// the X events a visible window waits for (the reports' tree scrolls when it opens).
			SplashForm.Kill();
		}

		private void MainForm_Shown(object sender, EventArgs e)
		{
			// The reports show first, once the window shows. A screen made visible while the
			// window is still hidden would show (and Init) again with the window, and the
			// settings would leave the panel the reports sent the user to.
			GotoScreen("btReports");
		}

		/// <summary>
		/// The screen that shows now.
		/// </summary>
		public PWUserControl ActiveScreen
		{
			get { return _activeScreen; }
		}

		/// <summary>
		/// Shows the screen of the screen button named buttonName (btReports, btSchedules,
		/// btSettings); a screen that may not be left now keeps showing.
		/// </summary>
		public static void GotoScreen(string buttonName)
		{
			_instance._GotoScreen(buttonName);
		}

		private void _GotoScreen(string buttonName)
		{
			PWUserControl screen;
			if (!_screens.TryGetValue(buttonName, out screen) || screen == _activeScreen)
			{
				return;
			}
			if (_activeScreen != null)
			{
				if (_activeScreen is PWMainPanel && !((PWMainPanel)_activeScreen).CheckMayLeave())
				{
					return;
				}
				_activeScreen.OnHide();
				_activeScreen.Visible = false;
			}
			_activeScreen = screen;
			screen.Dock = DockStyle.Fill;
			screen.Visible = true;
			screen.BringToFront();
		}

		/// <summary>
		/// The "Add modules" wizard, on the open networks; it starts the core threads again when it
		/// closes.
		/// </summary>
		public void StartAddModuleWizard()
		{
			PWCore.StopThreads();
			AddModuleWizardForm.ShowModal(this, null);
		}

		/// <summary>
		/// The meter wizard, as a child of this window (no licence, tariff or personal pages); it
		/// stops the meter threads when it stores, so the core threads start again when it closes.
		/// </summary>
		public void StartMeterWizard()
		{
			LanmeNex.MainForm.ShowModal(this);
			PWCore.StartThreads();
		}

		private void ScreenButton_Pressed(object sender, EventArgs e)
		{
			GotoScreen(((Control)sender).Name);
		}

		private void tmHeartBeat_Tick(object sender, EventArgs e)
		{
			if (PWApplication.StopRequested)
			{
				tmHeartBeat.Stop();
				WindowState = FormWindowState.Minimized;
				Close();
			}
		}

		private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			tmHeartBeat.Stop();
			foreach (PWUserControl screen in _screens.Values)
			{
				screen.Exit(true);
			}
			Exit();
		}

		private void MainForm_Paint(object sender, PaintEventArgs e)
		{
			// DrawRectangle paints one pixel beyond width and height.
			Rectangle rc = ClientRectangle;
			rc.Width -= 1;
			rc.Height -= 1;
			e.Graphics.DrawRectangle(borderPen, rc);
		}
	}
}
