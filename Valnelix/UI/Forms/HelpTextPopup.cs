using System;
using System.Drawing;
using System.Windows.Forms;

namespace Valnelix.UI.Forms
{
	/// <summary>
	/// Popup with a help text at the place of the help icon that opened it. The text is a
	/// translation code, "{rtf:...}" for a formatted text; with PlainText it is shown as it is
	/// (e.g. the last telegram of a meter).
	/// </summary>
	public class HelpTextPopup : PWPopupFrm
	{
		private RichTextBox rtText;
		private string _text;

		/// <summary>
		/// Screen point of the popup's top left corner.
		/// </summary>
		public Point PopupLocation { get; set; }

		/// <summary>
		/// Show the text as it is, untranslated and in a fixed font.
		/// </summary>
		public bool PlainText { get; set; }

		public HelpTextPopup(string title, string text)
		{
			_text = text ?? "";
			rtText = new RichTextBox();
			rtText.BorderStyle = BorderStyle.None;
			rtText.Dock = DockStyle.Fill;
			rtText.ReadOnly = true;
			rtText.BackColor = BackColor;
			rtText.Name = "rtText";
			pnMain.Controls.Add(rtText);
			Text = title ?? "";
			ClientSize = new Size(382, 238);
			IsSizable = true;
			StartPosition = FormStartPosition.Manual;
			Load += new EventHandler(HelpTextPopup_Load);
		}

		private void HelpTextPopup_Load(object sender, EventArgs e)
		{
			if (PlainText)
			{
				rtText.Font = new Font(FontFamily.GenericMonospace, 8.25f);
				rtText.Text = _text;
			}
			else
			{
				// A "{...}" text is replaced by PWTranslator with the form's other texts.
				rtText.Text = _text;
			}
			Location = PopupLocation;
		}
	}
}
