using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Valnelix.Core;
using Valnelix.Core.Threads;
using Valnelix.Dal;
using Valnelix.UI;
using Valnelix.UI.Controls;
using Valnelix.UI.Popups;

namespace ZenmeVio.Panels
{
	/// <summary>
	/// The switching schedules: the list of schedules on the left, the selected schedule's name,
	/// its disabled flag and its week on the right (a row per day from Monday, a cell per quarter
	/// hour; a click switches the quarter hour between off and on). Save stores the schedule and
	/// sends it to the appliances that follow it; a double-click on the list opens its popup.
	/// </summary>
	public class SchedulePanel : PWSubPanel
	{
		private ListBox lbSchedules;
		private Label lbName;
		private PWTextBox tbName;
		private PWCheckBox ckDisabled;
		private Panel pnWeek;
		private PWTextButton btNew;
		private PWTextButton btDelete;
		private PWTextButton btSave;

		private PWSchedule _schedule;
		private int[] _values;
		private bool _changed;
		private bool _filling;

		private const int DAY_LABEL_WIDTH = 30;
		private const int HOUR_LABEL_HEIGHT = 16;

		public SchedulePanel()
		{
			InitializeComponent();
			MayLeave += SchedulePanel_MayLeave;
		}

		private void InitializeComponent()
		{
			this.lbSchedules = new ListBox();
			this.lbName = new Label();
			this.tbName = new PWTextBox();
			this.ckDisabled = new PWCheckBox();
			this.pnWeek = new Panel();
			this.btNew = new PWTextButton();
			this.btDelete = new PWTextButton();
			this.btSave = new PWTextButton();
			this.pnBottom.SuspendLayout();
			this.SuspendLayout();
			// 
			// lbSchedules
			// 
			this.lbSchedules.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
			this.lbSchedules.DisplayMember = "Name";
			this.lbSchedules.IntegralHeight = false;
			this.lbSchedules.Location = new Point(10, 10);
			this.lbSchedules.Name = "lbSchedules";
			this.lbSchedules.Size = new Size(200, 490);
			this.lbSchedules.TabIndex = 0;
			this.lbSchedules.SelectedIndexChanged += new EventHandler(lbSchedules_SelectedIndexChanged);
			this.lbSchedules.DoubleClick += new EventHandler(lbSchedules_DoubleClick);
			// 
			// lbName
			// 
			this.lbName.AutoSize = true;
			this.lbName.BackColor = Color.Transparent;
			this.lbName.Location = new Point(225, 13);
			this.lbName.Name = "lbName";
			this.lbName.Text = "{Name}";
			// 
			// tbName
			// 
			this.tbName.Location = new Point(290, 10);
			this.tbName.Name = "tbName";
			this.tbName.Size = new Size(250, 20);
			this.tbName.TabIndex = 1;
			this.tbName.TextChanged += new EventHandler(Field_Changed);
			// 
			// ckDisabled
			// 
			this.ckDisabled.BackColor = Color.Transparent;
			this.ckDisabled.Location = new Point(560, 10);
			this.ckDisabled.Name = "ckDisabled";
			this.ckDisabled.Size = new Size(200, 20);
			this.ckDisabled.TabIndex = 2;
			this.ckDisabled.Text = "{Disabled}";
			this.ckDisabled.CheckedChanged += new EventHandler(Field_Changed);
			// 
			// pnWeek
			// 
			this.pnWeek.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.pnWeek.BackColor = Color.White;
			this.pnWeek.Location = new Point(225, 45);
			this.pnWeek.Name = "pnWeek";
			this.pnWeek.Size = new Size(DAY_LABEL_WIDTH + PWSchedule.VALUES_PER_DAY * 6 + 1, HOUR_LABEL_HEIGHT + 7 * 24 + 1);
			this.pnWeek.Paint += new PaintEventHandler(pnWeek_Paint);
			this.pnWeek.MouseDown += new MouseEventHandler(pnWeek_MouseDown);
			// 
			// btNew
			// 
			this.btNew.Location = new Point(10, 30);
			this.btNew.Name = "btNew";
			this.btNew.Size = new Size(90, 23);
			this.btNew.TabIndex = 3;
			this.btNew.Title = "{New}";
			this.btNew.Click += new EventHandler(btNew_Click);
			// 
			// btDelete
			// 
			this.btDelete.Location = new Point(110, 30);
			this.btDelete.Name = "btDelete";
			this.btDelete.Size = new Size(90, 23);
			this.btDelete.TabIndex = 4;
			this.btDelete.Title = "{Delete}";
			this.btDelete.Click += new EventHandler(btDelete_Click);
			// 
			// btSave
			// 
			this.btSave.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.btSave.Location = new Point(545, 30);
			this.btSave.Name = "btSave";
			this.btSave.Size = new Size(90, 23);
			this.btSave.TabIndex = 5;
			this.btSave.Title = "{Save}";
			this.btSave.Click += new EventHandler(btSave_Click);
			// 
			// pnBottom
			// 
			this.pnBottom.Controls.Add(this.btNew);
			this.pnBottom.Controls.Add(this.btDelete);
			this.pnBottom.Controls.Add(this.btSave);
			// 
			// SchedulePanel
			// 
			this.Controls.Add(this.lbSchedules);
			this.Controls.Add(this.lbName);
			this.Controls.Add(this.tbName);
			this.Controls.Add(this.ckDisabled);
			this.Controls.Add(this.pnWeek);
			this.Name = "SchedulePanel";
			this.Size = new Size(902, 589);
			this.pnBottom.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		public override void Init(bool firsttime)
		{
			base.Init(firsttime);
			if (firsttime)
			{
				GetTabOrder().AddToTabOrder(lbSchedules, tbName, ckDisabled, btNew, btDelete, btSave);
			}
			LoadList(_schedule);
		}

		public override void OnHide()
		{
			CheckMayLeave();
		}

		public override void Exit(bool closing)
		{
			if (!closing)
			{
				CheckMayLeave();
			}
		}

		private void LoadList(PWSchedule select)
		{
			// _filling keeps the clearing and refilling from reaching the selection handler. It is
			// cleared before the selection is set, so that selection goes through Show.
			_filling = true;
			lbSchedules.Items.Clear();
			foreach (PWSchedule sched in PWSchedule.List)
			{
				lbSchedules.Items.Add(sched);
			}
			_filling = false;
			if (select != null && lbSchedules.Items.Contains(select))
			{
				lbSchedules.SelectedItem = select;
			}
			else if (lbSchedules.Items.Count > 0)
			{
				lbSchedules.SelectedIndex = 0;
			}
			else
			{
				Show(null);
			}
		}

		private void Show(PWSchedule sched)
		{
			_filling = true;
			_schedule = sched;
			// With no schedule, an all-off week keeps painting and indexing working.
			_values = sched == null ? new int[7 * PWSchedule.VALUES_PER_DAY] : sched.ScheduleValues;
			tbName.Text = sched == null ? "" : sched.Name;
			ckDisabled.Checked = sched != null && sched.Disabled;
			tbName.Enabled = ckDisabled.Enabled = pnWeek.Enabled = btDelete.Enabled = btSave.Enabled = sched != null;
			_changed = false;
			_filling = false;
			pnWeek.Invalidate();
		}

		private void lbSchedules_SelectedIndexChanged(object sender, EventArgs e)
		{
			// This is a reference comparison, so selecting the shown schedule again does nothing.
			if (_filling || lbSchedules.SelectedItem == _schedule)
			{
				return;
			}
			if (!CheckMayLeave())
			{
				// Reselecting the old item raises this handler again, and it returns at the check
				// above.
				lbSchedules.SelectedItem = _schedule;
				return;
			}
			Show(lbSchedules.SelectedItem as PWSchedule);
		}

		/// <summary>
		/// A double-click opens the schedule's settings popup (name, disabled flag, the appliances
		/// that follow it); what it saved shows here.
		/// </summary>
		private void lbSchedules_DoubleClick(object sender, EventArgs e)
		{
			PWSchedule sched = _schedule;
			// Unsaved edits are saved or dropped before the popup opens.
			if (sched != null && CheckMayLeave() && SettingsPopup.ShowSettings(this, sched))
			{
				// The selection stays on the same object, so the handler returns early; Show
				// reloads the fields itself.
				LoadList(sched);
				Show(sched);
			}
		}

		private void Field_Changed(object sender, EventArgs e)
		{
			if (!_filling)
			{
				_changed = true;
			}
		}

		/// <summary>
		/// Unsaved changes are saved, dropped or kept on screen as the user answers.
		/// </summary>
		private bool SchedulePanel_MayLeave()
		{
			if (!_changed || _schedule == null)
			{
				return true;
			}
			switch (PWMessageBox.Show(this, "{Save changes to the schedule?}", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question))
			{
				case DialogResult.Yes:
					// A failed save, such as a rejected name, keeps the panel open.
					return Save();
				case DialogResult.No:
					_changed = false;
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Toggles a quarter hour of the week as shown (day 0 is Monday).
		/// </summary>
		private void ToggleQuarter(int day, int quarter)
		{
			int ix = day * PWSchedule.VALUES_PER_DAY + quarter;
			// Any nonzero value counts as on. A toggle writes 0 or 1.
			_values[ix] = _values[ix] == 0 ? 1 : 0;
			_changed = true;
			pnWeek.Invalidate();
		}

		private void pnWeek_MouseDown(object sender, MouseEventArgs e)
		{
			if (_schedule == null)
			{
				return;
			}
			// Each cell is 6 pixels by 24 pixels at design size. At x = 63: (63 - 30) * V / (6 *
			// V) = 5, which is quarter 5. At y = 74: 58 * 7 / 168 = 2, which is day 2.
			int quarter = (e.X - DAY_LABEL_WIDTH) * PWSchedule.VALUES_PER_DAY / (pnWeek.Width - DAY_LABEL_WIDTH - 1);
			int day = (e.Y - HOUR_LABEL_HEIGHT) * 7 / (pnWeek.Height - HOUR_LABEL_HEIGHT - 1);
			// The X and Y checks are needed because integer division truncates toward zero. A
			// click 2 pixels left of the grid would otherwise give quarter 0.
			if (quarter >= 0 && quarter < PWSchedule.VALUES_PER_DAY && day >= 0 && day < 7 && e.X >= DAY_LABEL_WIDTH && e.Y >= HOUR_LABEL_HEIGHT)
			{
				ToggleQuarter(day, quarter);
			}
		}

		private void pnWeek_Paint(object sender, PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			float cw = (pnWeek.Width - DAY_LABEL_WIDTH - 1) / (float)PWSchedule.VALUES_PER_DAY;
			float ch = (pnWeek.Height - HOUR_LABEL_HEIGHT - 1) / 7f;
			// The names start at Sunday, which is why each row's label index is shifted by one.
			string[] days = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.AbbreviatedDayNames;
			using (Brush on = new SolidBrush(Color.FromArgb(26, 72, 106)))
			{
				for (int d = 0; d < 7; d++)
				{
					float y = HOUR_LABEL_HEIGHT + d * ch;
					// Day 0 is Monday.
					g.DrawString(days[(d + 1) % 7], Font, Brushes.Black, 2, y + 2);
					for (int q = 0; q < PWSchedule.VALUES_PER_DAY; q++)
					{
						if (_values != null && _values[d * PWSchedule.VALUES_PER_DAY + q] != 0)
						{
							g.FillRectangle(on, DAY_LABEL_WIDTH + q * cw, y, cw, ch);
						}
					}
					g.DrawLine(Pens.Gray, DAY_LABEL_WIDTH, y, pnWeek.Width - 1, y);
				}
				g.DrawLine(Pens.Gray, DAY_LABEL_WIDTH, pnWeek.Height - 1, pnWeek.Width - 1, pnWeek.Height - 1);
				for (int h = 0; h <= 24; h++)
				{
					// Four cells make an hour. Labels go on every second hour. h = 24 only draws
					// the closing line.
					float x = DAY_LABEL_WIDTH + h * 4 * cw;
					if (h < 24 && h % 2 == 0)
					{
						g.DrawString(h.ToString(), Font, Brushes.Black, x, 1);
					}
					g.DrawLine(Pens.Gray, x, HOUR_LABEL_HEIGHT, x, pnWeek.Height - 1);
				}
			}
		}

		private void btNew_Click(object sender, EventArgs e)
		{
			if (!CheckMayLeave())
			{
				return;
			}
			PWSchedule sched = PWSchedule.Get(0);
			string name = _T("{New schedule}");
			int n = 1;
			// GetByName gives an Id above 0 for a name in use. The names tried are "New schedule",
			// then "New schedule 2", "New schedule 3", and so on.
			while (PWSchedule.GetByName(n == 1 ? name : name + " " + n).Id > 0)
			{
				n++;
			}
			sched.Name = n == 1 ? name : name + " " + n;
			sched.ScheduleValues = new int[7 * PWSchedule.VALUES_PER_DAY];
			// The schedule is stored at once, so it appears in the list and LoadList can select
			// it.
			sched.Store();
			LoadList(sched);
			tbName.Focus();
		}

		private void btDelete_Click(object sender, EventArgs e)
		{
			if (_schedule == null)
			{
				return;
			}
			if (PWMessageBox.Show(this, _F("{Delete schedule '{0}'?}", _schedule.Name), MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
			{
				return;
			}
			// The appliances are read before the delete so they can have their schedules sent
			// again afterwards.
			IList<PWAppliance> assigned = _schedule.AssignedAppliances;
			_schedule.Delete();
			// Clearing these keeps LoadList's selection change from offering to save the deleted
			// schedule.
			_changed = false;
			_schedule = null;
			SendScheduleThread.SendSchedules(assigned);
			LoadList(null);
		}

		private void btSave_Click(object sender, EventArgs e)
		{
			Save();
		}

		/// <summary>
		/// Stores name, flag and week, then sends the schedule to the appliances that follow it.
		/// </summary>
		private bool Save()
		{
			if (_schedule == null)
			{
				return true;
			}
			if (!Valnelix.UI.Util.CheckScheduleName(_schedule.Id, tbName.Text))
			{
				// Nothing is stored when the name check fails.
				return false;
			}
			_schedule.Name = tbName.Text;
			_schedule.Disabled = ckDisabled.Checked;
			_schedule.ScheduleValues = _values;
			_schedule.Store();
			_schedule.Refresh();
			_changed = false;
			SendScheduleThread.SendSchedules(_schedule.AssignedAppliances);
			PWCore.StartScheduleThread(_schedule);
			LoadList(_schedule);
			return true;
		}
	}
}
