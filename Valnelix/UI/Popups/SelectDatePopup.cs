using System;
using System.Drawing;
using System.Windows.Forms;

using Valnelix.UI.Controls;
using Valnelix.UI.Forms;

namespace Valnelix.UI.Popups
{
	/// <summary>
	/// Asks for a date on a calendar (e.g. the date from which an appliance's total counts).
	/// </summary>
	public class SelectDatePopup : PWPopupFrm
	{
		private MonthCalendar calDate;
		private PWTextButton btOk;
		private PWTextButton btCancel;

		public SelectDatePopup(string title, DateTime current)
		{
			Text = title;
			calDate = new MonthCalendar();
			// Only one day can be chosen, so SelectionStart is the chosen date.
			calDate.MaxSelectionCount = 1;
			calDate.Location = new Point(9, 6);
			calDate.Name = "calDate";
			// SetDate throws outside MinDate to MaxDate, so a current date out of range keeps the
			// calendar's default. The bounds themselves are excluded too.
			if(current > calDate.MinDate && current < calDate.MaxDate)
				calDate.SetDate(current);
			btOk = new PWTextButton();
			btOk.Name = "btOk";
			btOk.Title = "{Ok}";
			btOk.Location = new Point(9, 176);
			btOk.Click += new EventHandler(btOk_Click);
			btCancel = new PWTextButton();
			btCancel.Name = "btCancel";
			btCancel.Title = "{Cancel}";
			btCancel.Location = new Point(111, 176);
			btCancel.Click += new EventHandler(btCancel_Click);
			pnMain.Controls.Add(calDate);
			pnMain.Controls.Add(btOk);
			pnMain.Controls.Add(btCancel);
			ClientSize = new Size(240, 250);
			StartPosition = FormStartPosition.CenterParent;
			GetTabOrder().AddToTabOrder(calDate, btOk, btCancel);
		}

		/// <summary>
		/// The chosen date, or null when the user cancels.
		/// </summary>
		public static DateTime? ShowModal(string title, DateTime current)
		{
			using(SelectDatePopup dlg = new SelectDatePopup(title, current))
			{
				if(dlg.ShowDialog() != DialogResult.OK)
					return null;
				// This is read inside the using block, before the dialog is disposed; Date drops
				// any time part.
				return dlg.calDate.SelectionStart.Date;
			}
		}

		private void btOk_Click(object sender, EventArgs e)
		{
			DialogResult = DialogResult.OK;
			Close();
		}

		private void btCancel_Click(object sender, EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
			Close();
		}
	}
}
