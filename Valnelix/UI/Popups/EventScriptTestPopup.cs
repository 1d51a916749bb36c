using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using Valnelix.Core;
using Valnelix.Dal;
using Valnelix.Net.PTE.Parser;
using Valnelix.UI.Controls;
using Valnelix.UI.Forms;

namespace Valnelix.UI.Popups
{
	/// <summary>
	/// Runs an object's event script once, as for the chosen event, and shows what the script
	/// wrote and the error it stopped on.
	/// </summary>
	public class EventScriptTestPopup : PWPopupFrm
	{
		private PWClassObject _object;
		private PWComboBox cbEvent;
		private TextBox tbOutput;

		private EventScriptTestPopup(PWClassObject obj)
		{
			_object = obj;
			Text = "{Test event script}";
			cbEvent = new PWComboBox();
			cbEvent.DropDownStyle = ComboBoxStyle.DropDownList;
			cbEvent.Location = new Point(9, 6);
			cbEvent.Size = new Size(262, 21);
			cbEvent.Name = "cbEvent";
			cbEvent.SetItems(PWCore.GetEventTypes(obj));
			if(cbEvent.Items.Count > 0)
				cbEvent.SelectedIndex = 0;
			PWTextButton btRun = new PWTextButton();
			btRun.Name = "btRun";
			btRun.Title = "{Test}";
			btRun.Location = new Point(283, 6);
			btRun.Click += new EventHandler(btRun_Click);
			tbOutput = new TextBox();
			tbOutput.Multiline = true;
			tbOutput.ReadOnly = true;
			tbOutput.ScrollBars = ScrollBars.Both;
			tbOutput.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			tbOutput.Location = new Point(9, 33);
			tbOutput.Size = new Size(364, 190);
			tbOutput.Name = "tbOutput";
			pnMain.Controls.Add(cbEvent);
			pnMain.Controls.Add(btRun);
			pnMain.Controls.Add(tbOutput);
			ClientSize = new Size(382, 270);
			IsSizable = true;
			StartPosition = FormStartPosition.CenterParent;
			GetTabOrder().AddToTabOrder(cbEvent, btRun, tbOutput);
		}

		public static void ShowSettings(Control parent, PWClassObject obj)
		{
			if(obj == null)
				return;
			using(EventScriptTestPopup dlg = new EventScriptTestPopup(obj))
			{
				// The dialog is owned by the parent's form; a null parent shows it without an
				// owner.
				dlg.ShowDialog(parent == null ? null : parent.FindForm());
			}
		}

		/// <summary>
		/// The script runs in the scripts folder with the object's name and id and the event in
		/// its variables.
		/// </summary>
		private void btRun_Click(object sender, EventArgs e)
		{
			string root = PWApplication.EventScriptsRootFolder;
			// With no script file the path is the scripts folder itself, and File.Exists is false
			// for a folder, so the "not found" message is shown.
			string path = Path.Combine(root, _object.EventScriptFile ?? "");
			if(!File.Exists(path))
			{
				tbOutput.Text = _F("{File '{0}' not found.}", path);
				return;
			}
			// The parser is created outside the try so that both the catch and the finally can use
			// it.
			PteParser parser = new PteParser(null, "eventscripttest", root, path, null);
			try
			{
				// With no event selected, _event is an empty string.
				parser.Set("_event", cbEvent.SelectedIndex < 0 ? "" : cbEvent.Items[cbEvent.SelectedIndex].ToString());
				parser.Set("_object", _object.Name);
				parser.Set("_id", _object.Id);
				parser.RunScript(path);
				tbOutput.Text = parser.Flush();
			}
			catch(Exception ex)
			{
				// Whatever the script wrote before it failed is kept, with the error message after
				// it.
				tbOutput.Text = parser.Flush() + "\r\n" + ex.Message;
			}
			finally
			{
				// Exit runs whether the script finished or threw.
				parser.Exit();
			}
		}
	}
}
