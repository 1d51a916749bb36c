using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

using Valnelix.Dal;
using Valnelix.UI;
using Valnelix.UI.Controls;
using Valnelix.Util.PWEnum;

namespace ZenmeVio.Panels
{
	/// <summary>
	/// Settings / Energy tariffs: the electricity tariffs, each in force from its start date until
	/// the next one starts, with its price per kWh (off-peak and peak) and CO2 per kWh.
	/// </summary>
	public class TariffsPanel : ObjectsPanel
	{
		private Label lbStartDate;
		private DateTimePicker dpStartDate;
		private Label lbTariff;
		private PWNumberBox nbTariff;
		private Label lbPeakTariff;
		private PWNumberBox nbPeakTariff;
		private Label lbCO2;
		private PWNumberBox nbCO2;

		public TariffsPanel()
		{
			Title = "{Energy tariffs}";
			// Each label sits 3 pixels below its box: 43 against 40, 73 against 70, and so on.
			this.lbStartDate = NewLabel("{Start date}", 43);
			this.dpStartDate = new DateTimePicker();
			this.dpStartDate.Format = DateTimePickerFormat.Short;
			this.dpStartDate.Location = new Point(440, 40);
			this.dpStartDate.Name = "dpStartDate";
			this.dpStartDate.Size = new Size(150, 20);
			this.Controls.Add(this.dpStartDate);
			this.lbTariff = NewLabel("{Tariff (per kWh)}", 73);
			this.nbTariff = NewNumberBox("nbTariff", 70);
			this.lbPeakTariff = NewLabel("{Peak tariff (per kWh)}", 103);
			this.nbPeakTariff = NewNumberBox("nbPeakTariff", 100);
			this.lbCO2 = NewLabel("{CO2 (kg per kWh)}", 133);
			this.nbCO2 = NewNumberBox("nbCO2", 130);
			this.tbName.Size = new Size(250, 20);
			this.tbName.Location = new Point(440, 10);
		}

		private Label NewLabel(string text, int y)
		{
			Label lb = new Label();
			lb.AutoSize = true;
			lb.BackColor = Color.Transparent;
			lb.Location = new Point(275, y);
			lb.Text = text;
			this.Controls.Add(lb);
			return lb;
		}

		private PWNumberBox NewNumberBox(string name, int y)
		{
			PWNumberBox nb = new PWNumberBox();
			nb.Location = new Point(440, y);
			nb.Name = name;
			nb.Size = new Size(150, 20);
			this.Controls.Add(nb);
			return nb;
		}

		protected override IEnumerable GetObjects()
		{
			return PWTariff.List;
		}

		protected override PWClassObject CreateObject()
		{
			PWTariff tariff = PWTariff.Get(0);
			// New tariffs are electricity tariffs that start today.
			tariff["TariffType"] = (int)LogDataType.Electricity;
			tariff["StartDate"] = DateTime.Today;
			return tariff;
		}

		protected override void lvObjects_SelectedIndexChanged(object sender, EventArgs e)
		{
			base.lvObjects_SelectedIndexChanged(sender, e);
			PWTariff tariff = Selected as PWTariff;
			// This returns early while the date picker is not yet created, after the base handling
			// has run.
			if (dpStartDate == null)
			{
				return;
			}
			// A start date that is not a DateTime, such as a null, shows today.
			dpStartDate.Value = tariff != null && tariff["StartDate"] is DateTime ? (DateTime)tariff["StartDate"] : DateTime.Today;
			nbTariff.Value = tariff == null ? 0 : tariff.Tariff;
			nbPeakTariff.Value = tariff == null ? 0 : tariff.PeakTariff;
			nbCO2.Value = tariff == null ? 0 : tariff.CO2PerkWh;
			// With no tariff selected the fields show zeros and are disabled.
			dpStartDate.Enabled = nbTariff.Enabled = nbPeakTariff.Enabled = nbCO2.Enabled = tariff != null;
		}

		protected override bool Save()
		{
			PWTariff tariff = Selected as PWTariff;
			if (tariff == null)
			{
				return false;
			}
			// A NaN in any box stops the save before any field is written, so the tariff keeps its
			// old values.
			if (double.IsNaN(nbTariff.Value) || double.IsNaN(nbPeakTariff.Value) || double.IsNaN(nbCO2.Value))
			{
				PWMessageBox.Show(this, "{Not a number.}", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return false;
			}
			// Only the date part is stored, so a tariff takes effect from midnight of its start
			// date.
			tariff["StartDate"] = dpStartDate.Value.Date;
			tariff["Tariff"] = nbTariff.Value;
			tariff["PeakTariff"] = nbPeakTariff.Value;
			tariff["CO2PerkWh"] = nbCO2.Value;
			return base.Save();
		}
	}
}
