using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace Valnelix.UI.Forms
{
    /// <summary>
    /// The start-up picture with the program's title, version and build date. It runs on a
    /// thread of its own, so it keeps painting while the program starts; the first screen of the
    /// program removes it with Kill. UpdateText shows what the start is doing.
    /// </summary>
    public class SplashForm : Form
    {
        private static SplashForm _instance;
        private static readonly object _lock = new object();
        private Label lbTitle;
        private Label lbVersion;
        private Label lbText;

        private SplashForm(string title, string version, DateTime buildUtc)
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
            TopMost = true;
            BackgroundImage = Calberix.calberix_splash;
            BackgroundImageLayout = ImageLayout.Stretch;
            ClientSize = BackgroundImage != null ? BackgroundImage.Size : new Size(400, 250);
            Icon = Calberix.calberix;
            Text = PWTranslator._T(title);

            lbTitle = new Label();
            lbTitle.BackColor = Color.Transparent;
            lbTitle.Font = new Font(Util.FontName, 16f, FontStyle.Bold);
            lbTitle.AutoSize = true;
            lbTitle.Location = new Point(20, 20);
            lbTitle.Text = Text;

            lbVersion = new Label();
            lbVersion.BackColor = Color.Transparent;
            lbVersion.Font = Util.Font;
            lbVersion.AutoSize = true;
            lbVersion.Location = new Point(20, 60);
            lbVersion.Text = String.Format("{0} ({1:yyyy-MM-dd})", version, buildUtc.ToLocalTime());

            lbText = new Label();
            lbText.BackColor = Color.Transparent;
            lbText.Font = Util.Font;
            lbText.AutoSize = false;
            lbText.Dock = DockStyle.Bottom;
            lbText.Height = 20;

            Controls.Add(lbTitle);
            Controls.Add(lbVersion);
            Controls.Add(lbText);
        }

        /// <summary>
        /// Shows the splash; a splash that is still up is replaced.
        /// </summary>
        public static void Create(string title, string version, DateTime buildUtc)
        {
            Kill();
            ManualResetEvent shown = new ManualResetEvent(false);
            Thread t = new Thread(delegate()
            {
                SplashForm frm = new SplashForm(title, version, buildUtc);
                frm.Shown += delegate { shown.Set(); };
                lock (_lock)
                {
                    _instance = frm;
                }
                // A modal loop: under Mono the end of Application.Run on this thread would end
                // the program while the first screen's loop has not begun (it kills the splash
                // in its Load).
                frm.ShowDialog();
                frm.Dispose();
                shown.Set();
            });
            t.IsBackground = true;
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            shown.WaitOne(5000);
        }

        /// <summary>
        /// Closes the splash if it is up; does nothing otherwise.
        /// </summary>
        public static void Kill()
        {
            SplashForm frm;
            lock (_lock)
            {
                frm = _instance;
                _instance = null;
            }
            if (frm == null)
                return;
            try
            {
                frm.Invoke(new MethodInvoker(frm.Close));
            }
            catch
            {
            }
        }

        /// <summary>
        /// Shows text (a translation code or plain text) at the bottom of the splash.
        /// </summary>
        public static void UpdateText(string text)
        {
            SplashForm frm;
            lock (_lock)
            {
                frm = _instance;
            }
            if (frm == null)
                return;
            try
            {
                frm.Invoke(new MethodInvoker(delegate { frm.lbText.Text = PWTranslator._T(text); }));
            }
            catch
            {
            }
        }
    }
}
