/*
 * Exercises the custom WinForms controls, forms, message box and splash from Valnelix.UI without
 * real user input. Clicks are simulated by reflection, and message boxes are answered by a
 * WinForms timer. The message loop is pumped with Application.DoEvents so that work queued by Show
 * runs before the asserts. Static hooks such as the PWTranslator event and Util.Init are undone in
 * finally blocks, so no test leaves them set for the next one.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using Valnelix.UI;
using Valnelix.UI.Controls;
using Valnelix.UI.Forms;
using Xunit;

namespace Valnelix.Tests.UI
{
	[Collection("UI")]
	public class ControlsTests
	{
		/// <summary>
		/// Invokes the protected Control.OnClick by reflection, so the Click event fires as it
		/// would for a user click, even on a form that was never shown.
		/// </summary>
		private static void Click(Control ctrl)
		{
			typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(ctrl, new object[] { EventArgs.Empty });
		}

		/// <summary>
		/// Searches depth first in Controls order and returns the first match, or null when there
		/// is none. The parent's own tag is not checked. tag.Equals(c.Tag) gives false for a null
		/// Tag instead of throwing.
		/// </summary>
		private static Control FindByTag(Control parent, string tag)
		{
			foreach (Control c in parent.Controls)
			{
				if (tag.Equals(c.Tag))
					return c;
				Control found = FindByTag(c, tag);
				if (found != null)
					return found;
			}
			return null;
		}

		[Fact]
		public void ButtonBarRaisesButtonPressedWithTheButtonOfACloseBarOnIt()
		{
			using (PWButtonBar bar = new PWButtonBar())
			{
				PWCloseBar closeBar = new PWCloseBar();
				bar.Controls.Add(closeBar);
				object pressed = null;
				// The handler keeps the sender, so the assert can show the clicked control itself
				// was passed on, not the close bar or the button bar.
				bar.ButtonPressed += delegate(object sender, EventArgs e) { pressed = sender; };

				Control close = FindByTag(closeBar, "close");
				Click(close);
				Assert.Same(close, pressed);
				Assert.IsType<PWImageControl>(pressed);
			}
		}

		[Fact]
		public void FormTranslatesItsControlsOnFirstShow()
		{
			// Strips the braces and upper-cases the code, so "{Backup}" becomes "Backup" and then
			// "BACKUP", as the asserts expect.
			PWTranslator.TranslateTextHandler handler = delegate(string owner, string code) { return code.Trim('{', '}').ToUpper(); };
			PWTranslator.TranslateText += handler;
			try
			{
				using (PWForm form = new PWForm())
				{
					form.Text = "{Backup}";
					Label label = new Label();
					label.Text = "{Restore}";
					form.Controls.Add(label);
					form.Show();
					// Lets the messages queued by Show run, so the translation done on first show
					// has happened before the texts are read.
					Application.DoEvents();
					Assert.Equal("BACKUP", form.Text);
					Assert.Equal("RESTORE", label.Text);
					Assert.NotNull(form.Icon);
					form.Close();
				}
			}
			finally
			{
				// The event is static, so leaving the handler attached would translate the texts
				// in every later test.
				PWTranslator.TranslateText -= handler;
			}
		}

		[Fact]
		public void AFormWhoseOnlyTabStopHoldsNothingActiveShowsWithNoControlToFocus()
		{
			using (PWForm form = new PWForm())
			{
				PWUserControl host = new PWUserControl();
				PWTextBox box = new PWTextBox();
				// The disabled box is the host's only tab stop, so the host has nothing to focus
				// either.
				box.Enabled = false;
				host.Controls.Add(box);
				host.GetTabOrder().AddToTabOrder(box);
				form.Controls.Add(host);
				form.GetTabOrder().AddToTabOrder(host);
				// the first show looks for the first control of the tab order
				form.Show();
				Application.DoEvents();
				Assert.Null(form.GetTabOrder().FirstInTabOrder);
				Assert.Null(form.GetTabOrder().LastInTabOrder);
				form.Close();
			}
		}

		[Fact]
		public void StatusButtonShowsAStatusSetBeforeItEverBlinked()
		{
			using (PWStatusButton bt = new PWStatusButton())
			{
				// Not blinking: the interval reads 0, so the designer keeps none for the button.
				Assert.Equal(0, bt.BlinkInterval);
				bt.BlinkInterval = 400;
				// Going back to 0 after 400 must read 0 again, as it did before any blinking.
				bt.BlinkInterval = 0;
				Assert.Equal(0, bt.BlinkInterval);

				bt.Status = PWStatusButton.ButtonStatus.Ok;
				Assert.NotNull(bt.StatusImage);
				bt.Status = PWStatusButton.ButtonStatus.None;
				Assert.Null(bt.StatusImage);
			}
		}

		[Fact]
		public void MessageBoxWithTimeoutGivesItsDefault()
		{
			DateTime start = DateTime.Now;
			// The test asserts that Retry comes back only after at least one second, so the 1 acts
			// as a timeout in seconds and Retry as the result given when it expires.
			DialogResult result = PWMessageBox.Show(null, "{Not all nodes updated. Retry?}", MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Warning, 1, DialogResult.Retry);
			Assert.Equal(DialogResult.Retry, result);
			Assert.True(DateTime.Now - start >= TimeSpan.FromSeconds(1));
			Assert.False(PWMessageBox.IsShowingModal);
		}

		[Fact]
		public void SplashShowsUntilTheFirstScreenKillsIt()
		{
			SplashForm.Create("{SyteRio}", "2.22", new DateTime(2026, 12, 1, 0, 0, 0, DateTimeKind.Utc));
			Form splash = null;
			foreach (Form f in Application.OpenForms)
			{
				if (f is SplashForm)
					splash = f;
			}
			Assert.NotNull(splash);
			SplashForm.UpdateText("{Stopping programs...}");
			// Invoke runs the read on the thread that owns the splash, and Controls[2] depends on
			// the order the splash adds its controls.
			Assert.Contains("{Stopping programs...}", (string)splash.Invoke(new Func<string>(delegate { return splash.Controls[2].Text; })));
			SplashForm.Kill();
			// Polls for up to 50 × 100 ms, 5 s in all, because disposal is only checked for, not
			// waited on by Kill.
			for (int i = 0; i < 50 && !splash.IsDisposed; i++)
				System.Threading.Thread.Sleep(100);
			Assert.True(splash.IsDisposed);
			// Killing again, with no splash up, does nothing.
			SplashForm.Kill();
		}

		[Fact]
		public void AfterInitAMessageBoxShowsItsTextsTranslated()
		{
			Valnelix.UI.Util.Init(null);
			try
			{
				string shown = null;
				Form box = null;
				// A WinForms timer ticks on the UI thread, and the modal box runs its own message
				// loop, so the tick can find the box and press its accept button while Show is
				// still blocking.
				Timer t = new Timer();
				t.Interval = 100;
				t.Tick += delegate
				{
					foreach (Form f in Application.OpenForms)
					{
						if (f.GetType().Name == "MessageForm" && f.Visible)
							box = f;
					}
					if (box == null)
						return;
					t.Stop();
					foreach (Control c in box.Controls)
						shown += c.Text + "|";
					((Button)box.AcceptButton).PerformClick();
				};
				t.Start();
				DialogResult result = PWMessageBox.Show(null, "{Update not finished. Quit?}", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
				t.Dispose();
				Assert.Equal(DialogResult.Yes, result);
				// The text sits between two pipe separators and has no braces, so the message came
				// through translated after Init.
				Assert.Contains("|Update not finished. Quit?|", shown);
				Assert.Contains("|Yes|", shown);
				Assert.DoesNotContain("{", shown);
			}
			finally
			{
				Valnelix.UI.Util.Exit();
			}
		}
	}
}
