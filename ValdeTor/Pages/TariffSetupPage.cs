using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Valnelix.Dal;
using Valnelix.UI.Wizard.Controls;

namespace ValdeTor.Pages
{
    /// <summary>
    /// The electricity tariff in force: the price per kWh and the peak price. Next stores it.
    /// </summary>
    public class TariffSetupPage : ConfigWizardPage
    {
        /// <summary>
        /// Filled with the electricity tariff in force whenever the page is shown, and written back
        /// by Next.
        /// </summary>
        internal TextBox tbTariff, tbPeakTariff;

        public TariffSetupPage()
        {
            tbTariff = AddField("Tariff", "{Price per kWh:}", 10);
            tbPeakTariff = AddField("PeakTariff", "{Peak price per kWh:}", 40);
            OnShow += new PWWizardPage.PageHandledEventHandler(TariffSetupPage_OnShow);
            BeforeNextPage += new PWWizardPage.PageCancelEventHandler(TariffSetupPage_BeforeNextPage);
        }

        private TextBox AddField(string name, string title, int y)
        {
            Label lb = new Label();
            lb.Location = new Point(10, y + 3);
            lb.Name = "lb" + name;
            lb.Size = new Size(160, 20);
            lb.Text = title;
            TextBox tb = new TextBox();
            tb.Location = new Point(170, y);
            tb.Name = "tb" + name;
            tb.Width = 80;
            Controls.Add(lb);
            Controls.Add(tb);
            return tb;
        }

        private void TariffSetupPage_OnShow(object sender, PageHandledEventArgs e)
        {
            // Fields are filled only while the page is visible.
            if (!Visible)
                return;
            PWTariff tariff = PWTariff.GetByDate(DateTime.Now, PWEnum.LogDataType.Electricity);
            // Four decimals are shown, e.g. a price of 0.2 appears as "0.2000".
            tbTariff.Text = tariff.Tariff.ToString("0.0000");
            tbPeakTariff.Text = tariff.PeakTariff.ToString("0.0000");
        }

        private void TariffSetupPage_BeforeNextPage(object sender, CancelEventArgs e)
        {
            double price, peak;
            // Both fields must parse as numbers of zero or more. Otherwise Next is cancelled and
            // the page stays with the status message.
            if (!Double.TryParse(tbTariff.Text.Trim(), out price) || !Double.TryParse(tbPeakTariff.Text.Trim(), out peak) || price < 0 || peak < 0)
            {
                Wizard.Status = "{Invalid price.}";
                e.Cancel = true;
                return;
            }
            Wizard.Status = "";
            PWTariff tariff = PWTariff.GetByDate(DateTime.Now, PWEnum.LogDataType.Electricity);
            // Id 0 is taken as a new tariff, so it gets the electricity name and type before
            // Store.
            if (tariff.Id == 0)
            {
                tariff.Name = _T("{Electricity}");
                tariff["TariffType"] = (int)PWEnum.LogDataType.Electricity;
            }
            tariff["Tariff"] = price;
            tariff["PeakTariff"] = peak;
            tariff.Store();
        }
    }
}
