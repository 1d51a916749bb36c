using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Valnelix.Core;
using Valnelix.Settings;
using Valnelix.UI.Wizard.Controls;

namespace ValdeTor.Pages
{
    /// <summary>
    /// Reached when the portal can't be reached: a manual proxy (address, port, user, password).
    /// Next stores it and goes back to the licence page when the portal answers now, else on to
    /// manual activation.
    /// </summary>
    public class ProxySettingsPage : ConfigWizardPage
    {
        internal CheckBox ckManual;
        internal TextBox tbAddress, tbPort, tbUser, tbPassword;

        public ProxySettingsPage()
        {
            ckManual = new CheckBox();
            ckManual.Location = new Point(10, 10);
            ckManual.Width = 300;
            ckManual.Name = "ckManual";
            ckManual.Text = "{Use a proxy server}";
            Controls.Add(ckManual);
            tbAddress = AddField("Address", "{Address:}", 40);
            tbPort = AddField("Port", "{Port:}", 66);
            tbUser = AddField("User", "{User:}", 92);
            tbPassword = AddField("Password", "{Password:}", 118);
            // The password is masked.
            tbPassword.UseSystemPasswordChar = true;
            OnShow += new PWWizardPage.PageHandledEventHandler(ProxySettingsPage_OnShow);
            BeforeNextPage += new PWWizardPage.PageCancelEventHandler(ProxySettingsPage_BeforeNextPage);
        }

        private TextBox AddField(string name, string title, int y)
        {
            // Each label sits 3 px lower than its box, and callers place the fields 26 px apart.
            // Names get "lb" and "tb" prefixes.
            Label lb = new Label();
            lb.Location = new Point(10, y + 3);
            lb.Name = "lb" + name;
            lb.Text = title;
            TextBox tb = new TextBox();
            tb.Location = new Point(120, y);
            tb.Name = "tb" + name;
            tb.Width = 200;
            Controls.Add(lb);
            Controls.Add(tb);
            return tb;
        }

        private void ProxySettingsPage_OnShow(object sender, PageHandledEventArgs e)
        {
            if (!Visible)
                return;
            object manual;
            // Checked only for a stored bool true; a missing key or any other type leaves it
            // unchecked.
            ckManual.Checked = PWSettings.ProxySettings.TryGetValue("manual", out manual) && manual is bool && (bool)manual;
            tbAddress.Text = Get("address");
            tbPort.Text = Get("port");
            tbUser.Text = Get("user");
            tbPassword.Text = Get("password");
        }

        private string Get(string name)
        {
            object o;
            // A missing or null setting shows as empty text.
            return PWSettings.ProxySettings.TryGetValue(name, out o) && o != null ? o.ToString() : "";
        }

        private void ProxySettingsPage_BeforeNextPage(object sender, CancelEventArgs e)
        {
            // Cancelled first, so a bad port keeps the page. Otherwise the page is left by GoBack
            // or GotoPage.
            e.Cancel = true;
            int port = 0;
            // The port is parsed only when the box is checked; when unchecked, 0 is stored.
            // Nothing is stored on an invalid port.
            if (ckManual.Checked && !Int32.TryParse(tbPort.Text.Trim(), out port))
            {
                Wizard.Status = "{Invalid port.}";
                return;
            }
            // Address and user are stored even when unchecked, so they are still filled in next
            // time.
            PWSettings.ProxySettings["manual"] = ckManual.Checked;
            PWSettings.ProxySettings["address"] = tbAddress.Text.Trim();
            PWSettings.ProxySettings["port"] = port;
            PWSettings.ProxySettings["user"] = tbUser.Text.Trim();
            // Not trimmed, so leading or trailing spaces stay part of the password.
            PWSettings.ProxySettings["password"] = tbPassword.Text;
            // Saved before the connection check, so the settings are kept whatever it returns.
            PWPortal.SaveProxySettings();
            if (PWPortal.CheckServerConnection())
                Wizard.GoBack();
            else
                Wizard.GotoPage("ManuallyActivate");
        }
    }
}
