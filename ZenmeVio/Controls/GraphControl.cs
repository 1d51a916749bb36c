using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using ChartDirector;
using Valnelix.PWChart;
using Valnelix.UI;
using Valnelix.UI.Controls;
using Valnelix.Util;

namespace ZenmeVio.Controls
{
	/// <summary>
	/// Shows a report chart: the data given last is drawn through PWGraph at the control's size,
	/// again when the control is resized. Right-click opens the chart's menu.
	/// </summary>
	public class GraphControl : PWUserControl
	{
		public delegate void MenuOpeningHandler(CancelEventArgs e);
		public event MenuOpeningHandler OnMenuOpen;

		/// <summary>
		/// The maker is kept rather than the chart, so the same data can be drawn again at a new
		/// size on every resize.
		/// </summary>
		private delegate XYChart ChartMaker(int width, int height);
		private ChartMaker _maker;
		private Image _image;
		private ContextMenuStrip _menu;

		public GraphControl()
		{
			DoubleBuffered = true;
			BackColor = Color.White;
		}

		public void SetContextMenu(PWMenu.ContextMenuItem items)
		{
			_menu = new ContextMenuStrip();
			foreach (PWMenu.ContextMenuItem itm in Enum.GetValues(typeof(PWMenu.ContextMenuItem)))
			{
				// None is skipped. A flag gets a menu item only when all its bits are set in
				// items.
				if (itm != PWMenu.ContextMenuItem.None && (items & itm) == itm)
				{
					ToolStripMenuItem mi = new ToolStripMenuItem(itm.ToString());
					mi.Name = "mi" + itm.ToString();
					_menu.Items.Add(mi);
				}
			}
			PWMenu.SetContextMenu(_menu, this, new CancelEventHandler(Menu_Opening), new ToolStripItemClickedEventHandler(Menu_ItemClicked), items);
		}

		private void Menu_Opening(object sender, CancelEventArgs e)
		{
			if (OnMenuOpen != null)
			{
				OnMenuOpen(e);
			}
		}

		private void Menu_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
		{
			ToolStripMenuItem mi = e.ClickedItem as ToolStripMenuItem;
			// A menu item with a shortcut key acts as a key-up of that key, so the item and the
			// key share one handler. Items without one do nothing here.
			if (mi != null && mi.ShortcutKeys != Keys.None)
			{
				OnKeyUp(new KeyEventArgs(mi.ShortcutKeys));
			}
		}

		public void UpdateChart(PWFormattedLogDataList list, PWFormattedLogDataList comparison)
		{
			if (comparison == null)
			{
				// The delegate holds the list object itself, so changes made to that list later
				// show at the next redraw.
				SetChart(delegate(int w, int h) { return PWGraph.CreateXY(list, w, h, true, null); });
			}
			else
			{
				SetChart(delegate(int w, int h) { return PWGraph.CreateComparativeXY(list, comparison, w, h, true, null); });
			}
		}

		public void UpdateClimateChart(PWFormattedEnvironmentDataList list)
		{
			SetChart(delegate(int w, int h) { return PWGraph.CreateClimateXY(list, w, h, true, null); });
		}

		public void UpdateOccupationChart(PWFormattedMinutesDataList list)
		{
			SetChart(delegate(int w, int h) { return PWGraph.CreateOccupationXY(list, w, h, true, null); });
		}

		public void UpdateGanttChart(PWFormattedOnOffDataList list)
		{
			SetChart(delegate(int w, int h) { return PWGraph.CreateGantt(list, w, h, true, null); });
		}

		/// <summary>
		/// The chart as shown now, or null before any data was given.
		/// </summary>
		public Image Image
		{
			get { return _image; }
		}

		public void CopyToClipboard()
		{
			if (_image != null)
			{
				Clipboard.SetImage(_image);
			}
		}

		private void SetChart(ChartMaker maker)
		{
			_maker = maker;
			MakeImage();
		}

		private void MakeImage()
		{
			// Below 10 pixels in either direction no chart is made. The maker is kept, so the next
			// resize draws it.
			if (_maker == null || ClientSize.Width < 10 || ClientSize.Height < 10)
			{
				return;
			}
			// The old image is disposed only after the new one is in place, so a paint never meets
			// a disposed image.
			Image old = _image;
			_image = _maker(ClientSize.Width, ClientSize.Height).makeImage();
			if (old != null)
			{
				old.Dispose();
			}
			Invalidate();
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			MakeImage();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			if (_image != null)
			{
				e.Graphics.DrawImage(_image, 0, 0);
			}
		}
	}
}
