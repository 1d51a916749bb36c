using System.Drawing;
using System.Windows.Forms;

using Valnelix.Core;
using Valnelix.Settings;
using Valnelix.UI.Controls;

namespace ZenmeVio.Panels
{
	/// <summary>
	/// Settings / Program: the version, build date, database and program folder.
	/// </summary>
	public class ProgramPanel : PWSubPanel
	{
		private Label lbInfo;

		public ProgramPanel()
		{
			Title = "{Program}";
			this.lbInfo = new Label();
			this.lbInfo.AutoSize = true;
			this.lbInfo.BackColor = Color.Transparent;
			this.lbInfo.Location = new Point(20, 20);
			this.lbInfo.Name = "lbInfo";
			this.Controls.Add(this.lbInfo);
		}

		public override void Init(bool firsttime)
		{
			base.Init(firsttime);
			// The text is rebuilt at every Init, so a changed database path shows. The build date
			// is UTC and is shown without conversion.
			lbInfo.Text = _F("{Version: {0}}", PWSettings.ApplicationVersion) + "\n"
				+ _F("{Build date: {0}}", PWSettings.ApplicationBuildDateUTC.ToShortDateString()) + "\n"
				+ _F("{Database: {0}}", PWSettings.DatabasePath) + "\n"
				+ _F("{Program folder: {0}}", PWApplication.Paths.Root);
		}
	}
}
