using System;
using System.Collections.Generic;
using System.Drawing;
using System.Media;
using System.Windows.Forms;
using Valnelix.UI.Forms;

namespace Valnelix.UI
{
    /// <summary>
    /// Message box in the look of the PW forms. Texts in braces are translation codes, as are the
    /// button texts. With a timeout (seconds, 0 = none) the box closes by itself and gives the
    /// default result, so unattended runs of a wizard don't wait for ever.
    /// </summary>
    public static class PWMessageBox
    {
        /// <summary>
        /// A count rather than a flag: while boxes are nested it stays above 0 until the last one
        /// closes.
        /// </summary>
        private static int _showing;

        /// <summary>
        /// True while a box is open; timers of pages wait with their next step while it is.
        /// </summary>
        public static bool IsShowingModal
        {
            get { return _showing > 0; }
        }

        public static DialogResult Show(IWin32Window owner, string text)
        {
            return Show(owner, text, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public static DialogResult Show(IWin32Window owner, string text, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return Show(owner, text, buttons, icon, 0, DialogResult.None);
        }

        /// <summary>
        /// Plays the sound, then shows the box with defaultResult on its default button.
        /// </summary>
        public static DialogResult Show(IWin32Window owner, string text, MessageBoxButtons buttons, MessageBoxIcon icon, PWSound sound, DialogResult defaultResult)
        {
            try
            {
                SystemSounds.Exclamation.Play();
            }
            catch
            {
            }
            return Show(owner, text, buttons, icon, 0, defaultResult);
        }

        /// <summary>
        /// After timeout seconds (0 = never) the box closes and gives defaultResult; defaultResult
        /// is also the button that Enter presses.
        /// </summary>
        public static DialogResult Show(IWin32Window owner, string text, MessageBoxButtons buttons, MessageBoxIcon icon, int timeout, DialogResult defaultResult)
        {
            Control ctrl = owner as Control;
            // A call from another thread runs on the owner's UI thread and waits there for the
            // answer.
            if (ctrl != null && ctrl.InvokeRequired)
            {
                return (DialogResult)ctrl.Invoke(new Func<DialogResult>(delegate { return Show(owner, text, buttons, icon, timeout, defaultResult); }));
            }
            // The caption is the text of the owner's form, or empty when there is none.
            string caption = ctrl != null && ctrl.FindForm() != null ? ctrl.FindForm().Text : "";
            text = ctrl != null ? PWTranslator._T(ctrl, text) : PWTranslator._T(text);
            using (MessageForm frm = new MessageForm(text, caption, buttons, icon, timeout, defaultResult))
            {
                // The count goes up before the dialog opens and down in finally, so an exception
                // from ShowDialog doesn't leave IsShowingModal true.
                _showing++;
                try
                {
                    // An owner is passed only when it has a handle and is visible; otherwise the
                    // box opens without an owner.
                    if (ctrl != null && ctrl.IsHandleCreated && ctrl.Visible)
                        frm.ShowDialog(owner);
                    else
                        frm.ShowDialog();
                }
                finally
                {
                    _showing--;
                }
                // Closing with the window's close box leaves Result at defaultResult.
                return frm.Result;
            }
        }

        /// <summary>
        /// The window of one box.
        /// </summary>
        private class MessageForm : PWForm
        {
            private readonly DialogResult _default;
            private readonly int _timeout;
            private DateTime _closeAt;
            private Timer _timer;

            public DialogResult Result { get; private set; }

            public MessageForm(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, int timeout, DialogResult defaultResult)
            {
                _default = defaultResult;
                _timeout = timeout;
                // Preset so that any close not made through a button gives defaultResult.
                Result = defaultResult;
                Text = caption;
                FormBorderStyle = FormBorderStyle.FixedDialog;
                MaximizeBox = false;
                MinimizeBox = false;
                ShowInTaskbar = false;
                StartPosition = FormStartPosition.CenterParent;
                BackColor = ColorTranslator.FromHtml("#F1EEE9");

                PictureBox pbIcon = new PictureBox();
                pbIcon.Location = new Point(12, 12);
                pbIcon.Size = new Size(32, 32);
                pbIcon.Image = GetIcon(icon);
                Controls.Add(pbIcon);

                Label lbText = new Label();
                // The text starts beside the icon, or at the left edge when there is none.
                lbText.Location = new Point(pbIcon.Image == null ? 12 : 56, 12);
                // Height 0 leaves the height free, so the text wraps at 400 pixels and grows
                // downward.
                lbText.MaximumSize = new Size(400, 0);
                lbText.AutoSize = true;
                lbText.Text = text;
                Controls.Add(lbText);

                List<DialogResult> results = GetResults(buttons);
                // At least as tall as the 32-pixel icon: 12 + 32 = 44.
                int textBottom = Math.Max(44, 12 + lbText.PreferredHeight);
                // Each button takes 87 pixels, 75 wide plus a 12 gap. The width is the wider of
                // text and buttons; e.g. three buttons need 12 + 261 = 273.
                int width = Math.Max(lbText.Left + Math.Min(400, lbText.PreferredWidth) + 12, 12 + results.Count * 87);
                // The buttons are right-aligned: the last one ends 12 pixels from the right edge.
                int x = width - results.Count * 87;
                foreach (DialogResult result in results)
                {
                    Button bt = new Button();
                    // e.g. "{Yes}", the translation code for the result's name.
                    bt.Text = "{" + result.ToString() + "}";
                    bt.Tag = result;
                    bt.Size = new Size(75, 23);
                    bt.Location = new Point(x, textBottom + 12);
                    bt.Click += new EventHandler(Button_Click);
                    Controls.Add(bt);
                    GetTabOrder().AddToTabOrder(bt);
                    // Enter presses the first button unless a later one matches defaultResult.
                    // With None, the first button stays.
                    if (result == defaultResult || AcceptButton == null)
                        AcceptButton = bt;
                    // Esc presses Cancel, or the only button of a one-button box. YesNo and
                    // AbortRetryIgnore get no Esc button.
                    if (result == DialogResult.Cancel || results.Count == 1)
                        CancelButton = bt;
                    x += 87;
                }
                // Below the text: a 12 gap, 23 for the buttons and a 12 margin, 47 in all.
                ClientSize = new Size(width, textBottom + 47);
                if (timeout > 0)
                {
                    _timer = new Timer();
                    // Each tick compares against a deadline rather than counting ticks, so a late
                    // tick can't delay the close. The timeout is met to within 250 ms.
                    _timer.Interval = 250;
                    _timer.Tick += new EventHandler(Timer_Tick);
                }
                Shown += new EventHandler(MessageForm_Shown);
            }

            private static Image GetIcon(MessageBoxIcon icon)
            {
                switch (icon)
                {
                    case MessageBoxIcon.Error:
                        return SystemIcons.Error.ToBitmap();
                    case MessageBoxIcon.Warning:
                        return SystemIcons.Warning.ToBitmap();
                    case MessageBoxIcon.Question:
                        return SystemIcons.Question.ToBitmap();
                    case MessageBoxIcon.Information:
                        return SystemIcons.Information.ToBitmap();
                    default:
                        return null;
                }
            }

            private static List<DialogResult> GetResults(MessageBoxButtons buttons)
            {
                switch (buttons)
                {
                    case MessageBoxButtons.OKCancel:
                        return new List<DialogResult> { DialogResult.OK, DialogResult.Cancel };
                    case MessageBoxButtons.AbortRetryIgnore:
                        return new List<DialogResult> { DialogResult.Abort, DialogResult.Retry, DialogResult.Ignore };
                    case MessageBoxButtons.YesNoCancel:
                        return new List<DialogResult> { DialogResult.Yes, DialogResult.No, DialogResult.Cancel };
                    case MessageBoxButtons.YesNo:
                        return new List<DialogResult> { DialogResult.Yes, DialogResult.No };
                    case MessageBoxButtons.RetryCancel:
                        return new List<DialogResult> { DialogResult.Retry, DialogResult.Cancel };
                    default:
                        return new List<DialogResult> { DialogResult.OK };
                }
            }

            private void MessageForm_Shown(object sender, EventArgs e)
            {
                if (AcceptButton != null)
                    ((Control)AcceptButton).Focus();
                if (_timer != null)
                {
                    // The timeout counts from when the box is shown, not from when it was created.
                    _closeAt = DateTime.Now.AddSeconds(_timeout);
                    _timer.Start();
                }
            }

            private void Timer_Tick(object sender, EventArgs e)
            {
                if (DateTime.Now < _closeAt)
                    return;
                _timer.Stop();
                Result = _default;
                Close();
            }

            private void Button_Click(object sender, EventArgs e)
            {
                // Stopped so a tick can't close the form again and replace the clicked result with
                // defaultResult.
                if (_timer != null)
                    _timer.Stop();
                Result = (DialogResult)((Control)sender).Tag;
                Close();
            }

            protected override void Dispose(bool disposing)
            {
                // The timer is not held by a container of the form, so it is disposed here.
                if (disposing && _timer != null)
                    _timer.Dispose();
                base.Dispose(disposing);
            }
        }
    }
}
