using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace Valnelix.Tests.Backup
{
    /// <summary>
    /// Plays the user at the modal dialogs of a window, from a timer of the test's thread (it
    /// ticks in their loops too): a file dialog of the window gets the next name given by File
    /// and is confirmed (the dialogs open in its folder, as the user goes there); a message box
    /// is read into Messages and answered with Answer (else its first button).
    /// </summary>
    internal sealed class DialogDriver : IDisposable
    {
        private const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
        private readonly System.Windows.Forms.Timer _timer = new System.Windows.Forms.Timer();
        private readonly List<FileDialog> _dialogs = new List<FileDialog>();
        private readonly Queue<string> _files = new Queue<string>();
        public readonly List<string> Messages = new List<string>();
        public DialogResult Answer = DialogResult.OK;

        public DialogDriver(Form window)
        {
            foreach (FieldInfo fi in window.GetType().GetFields(Any))
                if (typeof(FileDialog).IsAssignableFrom(fi.FieldType))
                    _dialogs.Add((FileDialog)fi.GetValue(window));
            _timer.Interval = 100;
            _timer.Tick += Tick;
            _timer.Start();
        }

        private static object Field(FileDialog dlg, string name)
        {
            return typeof(FileDialog).GetField(name, Any).GetValue(dlg);
        }

        /// <summary>The name for the next file dialog.</summary>
        public void File(string path)
        {
            _files.Enqueue(path);
            foreach (FileDialog dlg in _dialogs)
                dlg.InitialDirectory = System.IO.Path.GetDirectoryName(path);
        }

        public static void Click(Control ctrl)
        {
            typeof(Control).GetMethod("OnClick", Any).Invoke(ctrl, new object[] { EventArgs.Empty });
        }

        private void Tick(object sender, EventArgs e)
        {
            foreach (FileDialog dlg in _dialogs)
            {
                Form form = (Form)Field(dlg, "form");
                if (form == null || !form.Visible || _files.Count == 0)
                    continue;
                ((ComboBox)Field(dlg, "fileNameComboBox")).Text = _files.Dequeue();
                // clicked from the loop, not from this tick (a timer does not tick inside its own tick)
                form.BeginInvoke(new MethodInvoker(((Button)Field(dlg, "openSaveButton")).PerformClick));
                return;
            }
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                if (form.GetType().Name != "MessageForm" || !form.Visible)
                    continue;
                Button answer = null;
                foreach (Control c in form.Controls)
                {
                    if (c is Label)
                        Messages.Add(c.Text);
                    else if (c is Button && (answer == null || Answer.Equals(c.Tag)))
                        answer = (Button)c;
                }
                form.BeginInvoke(new MethodInvoker(answer.PerformClick));
                return;
            }
        }

        /// <summary>Runs the test thread's loop until the condition holds (false after the time).</summary>
        public static bool Pump(Func<bool> condition, int seconds)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > end)
                    return false;
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return true;
        }

        public void Dispose()
        {
            _timer.Stop();
            _timer.Dispose();
        }
    }
}
