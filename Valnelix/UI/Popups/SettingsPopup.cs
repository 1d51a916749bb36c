/*
 * Picks a settings dialog subclass for a domain object, shows it modally and reports the result,
 * and manages an optional event-script section shared by all subclasses. ShowSettings climbs to
 * the top-level control, lets OnBeforeShowSettings veto the dialog, shows it and passes the
 * outcome to OnAfterShowSettings. When the form becomes visible it disables itself and starts
 * tmOpener; the tick calls the virtual FillForm and re-enables the form, so subclasses fill their
 * fields after the first paint. Load collects the event-type check boxes and then calls
 * EnableEventScript, whose object feeds SetEventScript; Save and SaveScript write those fields
 * back.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Valnelix.Dal;
using Valnelix.UI.Forms;
using Valnelix.UI.Controls;
using System.IO;
using System.ComponentModel;
using Valnelix.Core;
using Valnelix.Util;


namespace Valnelix.UI.Popups
{
	public class SettingsPopup : PWPopupFrm
	{
		public delegate bool BeforeShowSettingsHandler(PWClassObject obj);
		/// <summary>
		/// Static, so handlers attached here are consulted before every ShowSettings call for any
		/// subclass.
		/// </summary>
		public static event BeforeShowSettingsHandler OnBeforeShowSettings;
		public delegate void AfterShowSettingsHandler(PWClassObject obj, bool saved);
		/// <summary>
		/// Raised after the dialog closes, with saved true only for an OK result, and also by
		/// ForceSettingsUpdate.
		/// </summary>
		public static event AfterShowSettingsHandler OnAfterShowSettings;

		/// <summary>
		/// Raises the after-event with saved = true without showing any dialog, so listeners
		/// refresh as if obj had been saved.
		/// </summary>
		public static void ForceSettingsUpdate(PWClassObject obj)
		{
			if(OnAfterShowSettings != null)
				OnAfterShowSettings(obj, true);
		}

		public static bool ShowSettings(Control parent, PWClassObject obj, SettingsPopup dlg)
		{
			// Climbs to the top-level control so the dialog is owned by, and centered on, the
			// outer window rather than a nested control.
			while(parent.Parent != null)
				parent = parent.Parent;

			// Any exception from a handler or from the dialog ends here with false, and
			// OnAfterShowSettings is then not raised.
			try
			{
				if(dlg == null)
					return false;

				// A subscriber can veto opening by returning false. Only the last handler's return
				// value decides when several are attached.
				if((OnBeforeShowSettings != null) && !OnBeforeShowSettings(obj))
					return false;

				// Set again even though CreateSettingsPopup already set it, because dlg may come
				// from elsewhere and parent is now the top-level control that Load centers on.
				dlg._parent = parent;

				// Read-only hides Save and Defaults and relabels Cancel as Ok, so the only way out
				// returns false.
				if(dlg.ReadOnly)
				{
					dlg.btDefaults.Visible = dlg.btSave.Visible = false;
					dlg.btCancel.Title = dlg._T("{Ok}");
					dlg.ckEventScript.Enabled = false;
				}

				// OK is only set by btSave_Click after Save succeeds, so closing, Cancel and
				// Escape all yield false.
				bool res = dlg.ShowDialog(parent) == DialogResult.OK;

				if(OnAfterShowSettings != null)
					OnAfterShowSettings(obj, res);

				return res;

			}
			catch(Exception)
			{
			}

			return false;
		}

		public static bool ShowSettings(Control parent, PWClassObject obj)
		{
			// Editable dialog; the overload below opens it read-only when ro is true.
			return ShowSettings(parent, obj, CreateSettingsPopup(parent, obj, false));
		}

		public static bool ShowSettings(Control parent, PWClassObject obj, bool ro)
		{
			return ShowSettings(parent, obj, CreateSettingsPopup(parent, obj, ro));
		}

		/// <summary>
		/// The first matching type test wins. Returns null for any other object type, and also when
		/// building the dialog throws.
		/// </summary>
		public static SettingsPopup CreateSettingsPopup(Control parent, PWClassObject obj, bool ro)
		{
			try
			{
				SettingsPopup dlg;

				if(obj is PWRoom)
					dlg = new RoomSettingsPopup(obj as PWRoom);
				else if(obj is PWGroup)
					dlg = new GroupSettingsPopup(obj as PWGroup);
				else if(obj is PWAppliance)
					dlg = new ApplianceSettingsPopup(obj as PWAppliance);
				else if(obj is PWNetwork)
					dlg = new NetworkSettingsPopup(obj as PWNetwork);
				else if(obj is PWSchedule)
					dlg = new ScheduleSettingsPopup(obj as PWSchedule);
				else if(obj is PWTrigger)
					dlg = new TriggerSettingsPopup(obj as PWTrigger);
				else if(obj is PWModule)
				{
					PWModule mod = obj as PWModule;

					// The three P1 meter variants share one popup.
					switch(mod.Type)
					{
						case PWModuleType.P1METER:
						case PWModuleType.P1METER_USB:
						case PWModuleType.P1METER_TCP: dlg = new P1MeterSettingsPopup(mod); break;
						case PWModuleType.MODBUSMETER: dlg = new ModBusMeterSettingsPopup(mod); break;
						case PWModuleType.COMBINEDMETER: dlg = new CombinedMeterSettingsPopup(mod); break;
						// For other module types the module popup builds the dialog itself, so a
						// null result here leads ShowSettings to return false.
						default: dlg = ModuleSettingsPopup.ShowSettings(parent, new List<PWModule>(1) { obj as PWModule }); break;
					}
				}
				else
					return null;

				// Read-only is applied before the dialog is shown, so the controls are locked when
				// FillForm runs.
				if(ro)
					dlg.SetToReadOnly();

				// This is the caller's control, not yet climbed; ShowSettings replaces it with the
				// top-level one.
				dlg._parent = parent;

				return dlg;
			}
			catch(Exception)
			{
			}

			return null;
		}

		/// <summary>
		/// Must be set before the form loads, because Load reads its location and size to place the
		/// dialog.
		/// </summary>
		internal Control _parent;
		/// <summary>
		/// Object whose event-script fields are shown and saved. It is assigned only in
		/// SetEventScript, and null there turns the event-script panel off.
		/// </summary>
		internal PWClassObject _object;
		/// <summary>
		/// Filled at Load in left-to-right order, so index i pairs with the i-th entry of
		/// PWCore.GetEventTypes.
		/// </summary>
		internal List<PWCheckBox> _ckEventTypes = new List<PWCheckBox>();

		#region Designer generated code - DO NOT MODIFY THIS CODE!
		override protected void Dispose(bool disposing)
		{
			if(disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		// Required by the Windows Form Designer
		private System.ComponentModel.IContainer components;

		// NOTE: The following procedure is required by the Windows Form Designer
		// It can be modified using the Windows Form Designer.  
		// Do not modify it using the code editor.
		private Valnelix.UI.Controls.PWPanel pnGenericButtons;
		protected Valnelix.UI.Controls.PWPanel pnSettingsMain;
		/// <summary>
		/// Its Interval is never set, so it keeps the WinForms default of 100 ms between showing
		/// and filling the form.
		/// </summary>
		private System.Windows.Forms.Timer tmOpener;
		protected Valnelix.UI.Controls.PWTextButton btCancel;
		protected Valnelix.UI.Controls.PWTextButton btSave;
		protected Valnelix.UI.Controls.PWTextButton btDefaults;
		private Valnelix.UI.Controls.PWPanel pnEventScript;
		private Valnelix.UI.Controls.PWCheckBox ckEventScript;
		private System.Windows.Forms.GroupBox gbEventScript;
		private System.Windows.Forms.Label label1;
		private Valnelix.UI.Controls.PWTextBox tbEventScript;
		private Valnelix.UI.Controls.PWPanel pnEventTypes;
		private Valnelix.UI.Controls.PWCheckBox ckEventType4;
		private Valnelix.UI.Controls.PWCheckBox ckEventType3;
		private Valnelix.UI.Controls.PWCheckBox ckEventType2;
		private Valnelix.UI.Controls.PWCheckBox ckEventType1;
		private PWImageControl btSelectEventScript;
		private OpenFileDialog ofSelectScript;
		protected PWTextButton btEventScriptTest;
  /// <summary>
  /// The three panels sum to pnMain's height: buttons 38 at the bottom, event script 90 above them,
  /// and the settings area fills the remaining 275 (275 + 90 + 38 = 403).
  /// </summary>
  private void InitializeComponent()
  {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SettingsPopup));
      this.pnGenericButtons = new Valnelix.UI.Controls.PWPanel();
      this.btDefaults = new Valnelix.UI.Controls.PWTextButton();
      this.btCancel = new Valnelix.UI.Controls.PWTextButton();
      this.btSave = new Valnelix.UI.Controls.PWTextButton();
      this.pnSettingsMain = new Valnelix.UI.Controls.PWPanel();
      this.tmOpener = new System.Windows.Forms.Timer(this.components);
      this.pnEventScript = new Valnelix.UI.Controls.PWPanel();
      this.ckEventScript = new Valnelix.UI.Controls.PWCheckBox();
      this.gbEventScript = new System.Windows.Forms.GroupBox();
      this.btEventScriptTest = new Valnelix.UI.Controls.PWTextButton();
      this.btSelectEventScript = new Valnelix.UI.Controls.PWImageControl();
      this.pnEventTypes = new Valnelix.UI.Controls.PWPanel();
      this.ckEventType4 = new Valnelix.UI.Controls.PWCheckBox();
      this.ckEventType3 = new Valnelix.UI.Controls.PWCheckBox();
      this.ckEventType2 = new Valnelix.UI.Controls.PWCheckBox();
      this.ckEventType1 = new Valnelix.UI.Controls.PWCheckBox();
      this.label1 = new System.Windows.Forms.Label();
      this.tbEventScript = new Valnelix.UI.Controls.PWTextBox();
      this.ofSelectScript = new System.Windows.Forms.OpenFileDialog();
      this.pnMain.SuspendLayout();
      this.pnGenericButtons.SuspendLayout();
      this.pnEventScript.SuspendLayout();
      this.gbEventScript.SuspendLayout();
      this.pnEventTypes.SuspendLayout();
      this.SuspendLayout();
      // 
      // pnMain
      // 
      this.pnMain.Controls.Add(this.pnSettingsMain);
      this.pnMain.Controls.Add(this.pnEventScript);
      this.pnMain.Controls.Add(this.pnGenericButtons);
      this.pnMain.Size = new System.Drawing.Size(382, 403);
      // 
      // _lbTitle
      // 
      this._lbTitle.Size = new System.Drawing.Size(96, 19);
      this._lbTitle.Text = "{Settings}";
      // 
      // bbTop
      // 
      this.bbTop.Size = new System.Drawing.Size(382, 25);
      // 
      // btClose
      // 
      this.btClose.Location = new System.Drawing.Point(371, 2);
      // 
      // bbBottom
      // 
      this.bbBottom.Location = new System.Drawing.Point(2, 430);
      this.bbBottom.Size = new System.Drawing.Size(382, 10);
      // 
      // pnGenericButtons
      // 
      this.pnGenericButtons.Controls.Add(this.btDefaults);
      this.pnGenericButtons.Controls.Add(this.btCancel);
      this.pnGenericButtons.Controls.Add(this.btSave);
      this.pnGenericButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.pnGenericButtons.Location = new System.Drawing.Point(0, 365);
      this.pnGenericButtons.Name = "pnGenericButtons";
      this.pnGenericButtons.Size = new System.Drawing.Size(382, 38);
      this.pnGenericButtons.TabIndex = 0;
      // 
      // btDefaults
      // 
      this.btDefaults.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.btDefaults.BackColor = System.Drawing.Color.Transparent;
      this.btDefaults.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.btDefaults.ForeColor = System.Drawing.Color.Black;
      this.btDefaults.Image = ((System.Drawing.Image)(resources.GetObject("btDefaults.Image")));
      this.btDefaults.ImageInflation = 0;
      this.btDefaults.ImageOnControl = System.Windows.Forms.ImageLayout.None;
      this.btDefaults.Location = new System.Drawing.Point(9, 10);
      this.btDefaults.Margin = new System.Windows.Forms.Padding(0);
      this.btDefaults.Name = "btDefaults";
      this.btDefaults.Size = new System.Drawing.Size(90, 21);
      this.btDefaults.StatusLocation = new System.Drawing.Point(0, 0);
      this.btDefaults.StatusSize = 0;
      this.btDefaults.TabIndex = 0;
      this.btDefaults.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
      this.btDefaults.TextTop = 0;
      this.btDefaults.Title = "{Default}";
      this.btDefaults.Visible = false;
      this.btDefaults.Click += new System.EventHandler(this.btDefaults_Click);
      // 
      // btCancel
      // 
      this.btCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.btCancel.BackColor = System.Drawing.Color.Transparent;
      this.btCancel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.btCancel.ForeColor = System.Drawing.Color.Black;
      this.btCancel.Image = ((System.Drawing.Image)(resources.GetObject("btCancel.Image")));
      this.btCancel.ImageInflation = 0;
      this.btCancel.ImageOnControl = System.Windows.Forms.ImageLayout.None;
      this.btCancel.Location = new System.Drawing.Point(283, 10);
      this.btCancel.Margin = new System.Windows.Forms.Padding(0);
      this.btCancel.Name = "btCancel";
      this.btCancel.Size = new System.Drawing.Size(90, 21);
      this.btCancel.StatusLocation = new System.Drawing.Point(0, 0);
      this.btCancel.StatusSize = 0;
      this.btCancel.TabIndex = 2;
      this.btCancel.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
      this.btCancel.TextTop = 0;
      this.btCancel.Title = "{Cancel}";
      this.btCancel.Click += new System.EventHandler(this.btCancel_Click);
      // 
      // btSave
      // 
      this.btSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.btSave.BackColor = System.Drawing.Color.Transparent;
      this.btSave.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.btSave.ForeColor = System.Drawing.Color.Black;
      this.btSave.Image = ((System.Drawing.Image)(resources.GetObject("btSave.Image")));
      this.btSave.ImageInflation = 0;
      this.btSave.ImageOnControl = System.Windows.Forms.ImageLayout.None;
      this.btSave.Location = new System.Drawing.Point(181, 10);
      this.btSave.Margin = new System.Windows.Forms.Padding(0);
      this.btSave.Name = "btSave";
      this.btSave.Size = new System.Drawing.Size(90, 21);
      this.btSave.StatusLocation = new System.Drawing.Point(0, 0);
      this.btSave.StatusSize = 0;
      this.btSave.TabIndex = 1;
      this.btSave.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
      this.btSave.TextTop = 0;
      this.btSave.Title = "{Save}";
      this.btSave.Click += new System.EventHandler(this.btSave_Click);
      // 
      // pnSettingsMain
      // 
      this.pnSettingsMain.Dock = System.Windows.Forms.DockStyle.Fill;
      this.pnSettingsMain.Location = new System.Drawing.Point(0, 0);
      this.pnSettingsMain.Name = "pnSettingsMain";
      this.pnSettingsMain.Size = new System.Drawing.Size(382, 275);
      this.pnSettingsMain.TabIndex = 0;
      // 
      // tmOpener
      // 
      this.tmOpener.Tick += new System.EventHandler(this.tmOpener_Tick);
      // 
      // pnEventScript
      // 
      this.pnEventScript.Controls.Add(this.ckEventScript);
      this.pnEventScript.Controls.Add(this.gbEventScript);
      this.pnEventScript.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.pnEventScript.Location = new System.Drawing.Point(0, 275);
      this.pnEventScript.Name = "pnEventScript";
      this.pnEventScript.Size = new System.Drawing.Size(382, 90);
      this.pnEventScript.TabIndex = 70;
      // 
      // ckEventScript
      // 
      this.ckEventScript.AutoSize = true;
      this.ckEventScript.Location = new System.Drawing.Point(9, 0);
      this.ckEventScript.Name = "ckEventScript";
      this.ckEventScript.Size = new System.Drawing.Size(83, 17);
      this.ckEventScript.TabIndex = 1;
      this.ckEventScript.Text = "Event script";
      this.ckEventScript.UseVisualStyleBackColor = true;
      this.ckEventScript.CheckedChanged += new System.EventHandler(this.ckEventScript_CheckedChanged);
      // 
      // gbEventScript
      // 
      this.gbEventScript.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                  | System.Windows.Forms.AnchorStyles.Left)
                  | System.Windows.Forms.AnchorStyles.Right)));
      this.gbEventScript.Controls.Add(this.btEventScriptTest);
      this.gbEventScript.Controls.Add(this.btSelectEventScript);
      this.gbEventScript.Controls.Add(this.pnEventTypes);
      this.gbEventScript.Controls.Add(this.label1);
      this.gbEventScript.Controls.Add(this.tbEventScript);
      this.gbEventScript.Location = new System.Drawing.Point(9, 10);
      this.gbEventScript.Name = "gbEventScript";
      this.gbEventScript.Size = new System.Drawing.Size(364, 76);
      this.gbEventScript.TabIndex = 0;
      this.gbEventScript.TabStop = false;
      // 
      // btEventScriptTest
      // 
      this.btEventScriptTest.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.btEventScriptTest.BackColor = System.Drawing.Color.Transparent;
      this.btEventScriptTest.Enabled = false;
      this.btEventScriptTest.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.btEventScriptTest.ForeColor = System.Drawing.Color.Black;
      this.btEventScriptTest.Image = ((System.Drawing.Image)(resources.GetObject("btEventScriptTest.Image")));
      this.btEventScriptTest.ImageInflation = 0;
      this.btEventScriptTest.ImageOnControl = System.Windows.Forms.ImageLayout.None;
      this.btEventScriptTest.Location = new System.Drawing.Point(266, 28);
      this.btEventScriptTest.Margin = new System.Windows.Forms.Padding(0);
      this.btEventScriptTest.Name = "btEventScriptTest";
      this.btEventScriptTest.Size = new System.Drawing.Size(90, 21);
      this.btEventScriptTest.StatusLocation = new System.Drawing.Point(0, 0);
      this.btEventScriptTest.StatusSize = 0;
      this.btEventScriptTest.TabIndex = 66;
      this.btEventScriptTest.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
      this.btEventScriptTest.TextTop = 0;
      this.btEventScriptTest.Title = "{Test}";
      this.btEventScriptTest.Click += new System.EventHandler(this.btEventScriptTest_Click);
      // 
      // btSelectEventScript
      // 
      this.btSelectEventScript.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.btSelectEventScript.BackColor = System.Drawing.Color.Transparent;
      this.btSelectEventScript.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.btSelectEventScript.ForeColor = System.Drawing.Color.Black;
      this.btSelectEventScript.Image = Images.button_37;
      this.btSelectEventScript.ImageInflation = 0;
      this.btSelectEventScript.ImageOnControl = System.Windows.Forms.ImageLayout.None;
      this.btSelectEventScript.Location = new System.Drawing.Point(205, 28);
      this.btSelectEventScript.Name = "btSelectEventScript";
      this.btSelectEventScript.Size = new System.Drawing.Size(37, 21);
      this.btSelectEventScript.StatusLocation = new System.Drawing.Point(0, 0);
      this.btSelectEventScript.StatusSize = 0;
      this.btSelectEventScript.TabIndex = 65;
      this.btSelectEventScript.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
      this.btSelectEventScript.TextTop = 0;
      this.btSelectEventScript.Title = "{...}";
      this.btSelectEventScript.Click += new System.EventHandler(this.btSelectEventScript_Click);
      // 
      // pnEventTypes
      // 
      this.pnEventTypes.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.pnEventTypes.Controls.Add(this.ckEventType4);
      this.pnEventTypes.Controls.Add(this.ckEventType3);
      this.pnEventTypes.Controls.Add(this.ckEventType2);
      this.pnEventTypes.Controls.Add(this.ckEventType1);
      this.pnEventTypes.Location = new System.Drawing.Point(3, 52);
      this.pnEventTypes.Margin = new System.Windows.Forms.Padding(0);
      this.pnEventTypes.Name = "pnEventTypes";
      this.pnEventTypes.Padding = new System.Windows.Forms.Padding(5, 0, 0, 0);
      this.pnEventTypes.Size = new System.Drawing.Size(358, 23);
      this.pnEventTypes.TabIndex = 2;
      // 
      // ckEventType4
      // 
      this.ckEventType4.AutoSize = true;
      this.ckEventType4.Dock = System.Windows.Forms.DockStyle.Left;
      this.ckEventType4.Location = new System.Drawing.Point(272, 0);
      this.ckEventType4.Name = "ckEventType4";
      this.ckEventType4.Padding = new System.Windows.Forms.Padding(0, 0, 5, 0);
      this.ckEventType4.Size = new System.Drawing.Size(89, 23);
      this.ckEventType4.TabIndex = 5;
      this.ckEventType4.Text = "EventType4";
      this.ckEventType4.UseVisualStyleBackColor = true;
      this.ckEventType4.Visible = false;
      // 
      // ckEventType3
      // 
      this.ckEventType3.AutoSize = true;
      this.ckEventType3.Dock = System.Windows.Forms.DockStyle.Left;
      this.ckEventType3.Location = new System.Drawing.Point(183, 0);
      this.ckEventType3.Name = "ckEventType3";
      this.ckEventType3.Padding = new System.Windows.Forms.Padding(0, 0, 5, 0);
      this.ckEventType3.Size = new System.Drawing.Size(89, 23);
      this.ckEventType3.TabIndex = 4;
      this.ckEventType3.Text = "EventType3";
      this.ckEventType3.UseVisualStyleBackColor = true;
      this.ckEventType3.Visible = false;
      // 
      // ckEventType2
      // 
      this.ckEventType2.AutoSize = true;
      this.ckEventType2.Dock = System.Windows.Forms.DockStyle.Left;
      this.ckEventType2.Location = new System.Drawing.Point(94, 0);
      this.ckEventType2.Name = "ckEventType2";
      this.ckEventType2.Padding = new System.Windows.Forms.Padding(0, 0, 5, 0);
      this.ckEventType2.Size = new System.Drawing.Size(89, 23);
      this.ckEventType2.TabIndex = 3;
      this.ckEventType2.Text = "EventType2";
      this.ckEventType2.UseVisualStyleBackColor = true;
      this.ckEventType2.Visible = false;
      // 
      // ckEventType1
      // 
      this.ckEventType1.AutoSize = true;
      this.ckEventType1.Dock = System.Windows.Forms.DockStyle.Left;
      this.ckEventType1.Location = new System.Drawing.Point(5, 0);
      this.ckEventType1.Name = "ckEventType1";
      this.ckEventType1.Padding = new System.Windows.Forms.Padding(0, 0, 5, 0);
      this.ckEventType1.Size = new System.Drawing.Size(89, 23);
      this.ckEventType1.TabIndex = 2;
      this.ckEventType1.Text = "EventType1";
      this.ckEventType1.UseVisualStyleBackColor = true;
      this.ckEventType1.Visible = false;
      // 
      // label1
      // 
      this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.label1.AutoSize = true;
      this.label1.Location = new System.Drawing.Point(7, 12);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(34, 13);
      this.label1.TabIndex = 1;
      this.label1.Text = "Script";
      // 
      // tbEventScript
      // 
      this.tbEventScript.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.tbEventScript.Location = new System.Drawing.Point(8, 27);
      this.tbEventScript.Name = "tbEventScript";
      this.tbEventScript.Size = new System.Drawing.Size(191, 21);
      this.tbEventScript.TabIndex = 0;
      this.tbEventScript.TextChanged += new System.EventHandler(this.tbEventScript_TextChanged);
      // 
      // ofSelectScript
      // 
      this.ofSelectScript.FileOk += new System.ComponentModel.CancelEventHandler(this.ofSelectScript_FileOk);
      // 
      // SettingsPopup
      // 
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
      this.ClientSize = new System.Drawing.Size(386, 442);
      this.IsSizable = true;
      this.Name = "SettingsPopup";
      this.Text = "{Settings}";
      this.Load += new System.EventHandler(this.SettingsPopup_Load);
      this.VisibleChanged += new System.EventHandler(this.SettingsPopup_VisibleChanged);
      this.pnMain.ResumeLayout(false);
      this.pnGenericButtons.ResumeLayout(false);
      this.pnEventScript.ResumeLayout(false);
      this.pnEventScript.PerformLayout();
      this.gbEventScript.ResumeLayout(false);
      this.gbEventScript.PerformLayout();
      this.pnEventTypes.ResumeLayout(false);
      this.pnEventTypes.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();

  }
		#endregion

		/// <summary>
		/// The Defaults button starts hidden; a subclass sets DefaultButtonVisible to offer it. The
		/// key handler attached here is removed again in Exit.
		/// </summary>
		public SettingsPopup()
		{
			InitializeComponent();

			DefaultButtonVisible = false;

			KeyPress += new System.Windows.Forms.KeyPressEventHandler(SettingsPopup_KeyPress);
		}

		public override void Exit()
		{
			// Stops a pending tick so FillForm cannot run after the dialog has exited.
			tmOpener.Stop();

			KeyPress -= new System.Windows.Forms.KeyPressEventHandler(SettingsPopup_KeyPress);

			base.Exit();
		}

		private void SettingsPopup_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			if(e.Handled)
				return;

			switch((int)e.KeyChar)
			{
				// Escape (27) closes without saving and Enter (13) saves. Other keys are left
				// unhandled for the focused control.
				case 27 : btClose_Click(null, null); break;
				// Enter goes through btSave_Click, so in read-only mode Save returns false and the
				// dialog stays open.
				case 13 : btSave_Click(null, null); break;
				default : return;
			}

			e.Handled = true;
		}

		public bool DefaultButtonVisible
		{
			get
			{
				return btDefaults.Visible;
			}

			set
			{
				btDefaults.Visible = value;
			}
		}

		/// <summary>
		/// Called once per showing from the timer tick, while pnMain is still disabled.
		/// </summary>
		protected virtual void FillForm()
		{
		}

		/// <summary>
		/// Called by the Defaults button; the base class has nothing to reset.
		/// </summary>
		protected virtual void SetToDefaults()
		{
		}

		/// <summary>
		/// Also writes the normalized name back into the box, which raises TextChanged and updates
		/// the Test button.
		/// </summary>
		protected string GetScriptName()
		{
			string s = tbEventScript.Text.Trim();

			// A name with no dot gets ".pte", so "pump" becomes "pump.pte", while "pump.txt" is
			// kept as it is. An empty box stays empty.
			if(s.Length > 0 && !s.Contains("."))
				s += ".pte";

			if(tbEventScript.Text != s)
				tbEventScript.Text = s;

			return s;
		}

		/// <summary>
		/// Returns true after updating EventScriptFile and EventTypes and writing the file when
		/// needed. Returns false when the name resolves outside the scripts root or when an error
		/// occurs, which is reported in a message box. The existing file text is read first so
		/// PWCore.AddEventHandler can add to it.
		/// </summary>
		protected bool SaveScript()
		{
			string fname = "";
			
			try
			{
				#region Save script

				string script = "";
				bool   changed = false;

				// The root and the name are joined by plain concatenation, so the root must end in
				// a directory separator for the file to land inside it.
				fname = Path.GetFullPath(PWApplication.EventScriptsRootFolder + GetScriptName());

				// Rejects names that resolve outside the scripts root, such as "..\x.pte" after
				// GetFullPath, so only files under that folder are written. The check is
				// case-insensitive.
				if(!fname.StartsWith(PWApplication.EventScriptsRootFolder, StringComparison.CurrentCultureIgnoreCase))
					return false;

				if(!File.Exists(fname))
					changed = true;
				else
					script = File.ReadAllText(fname);

				// Stored relative to the root, and set even when the file is not rewritten.
				_object.EventScriptFile = fname.Substring(PWApplication.EventScriptsRootFolder.Length);

				string events = "";

				foreach(PWCheckBox ck in _ckEventTypes)
				{
					if(!ck.Checked)
						continue;

					string ev = ck.Tag.ToString();

					// The file is rewritten when any checked handler reported a change, or when
					// the file did not exist before.
					changed |= PWCore.AddEventHandler(_object, ref script, ev);

					// Every entry gets a leading comma, so checking "a" and "b" gives ",a,b".
					// Readers split with RemoveEmptyEntries, so the leading comma is harmless.
					// With nothing checked EventTypes becomes empty.
					events = events + String.Format(",{0}", ev);
				}

				// Replaces the whole list, so unchecked types are dropped from the object.
				_object.EventTypes = events;

				if(changed)
					File.WriteAllText(fname, script);

				return true;
				#endregion
			}
			catch (IOException ex)
			{
				PWMessageBox.Show(this, String.Format("{0}: '{1}'\n{2}", _T("{An error occured}"), fname, ex.Message), MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			catch (Exception ex)
			{
				PWMessageBox.Show(this, String.Format("{0}\n{1}", _T("{An error occured}"), ex.Message), MessageBoxButtons.OK, MessageBoxIcon.Error);
			}

			return false;
		}

		/// <summary>
		/// Returning false keeps the dialog open, because btSave_Click closes it only on true.
		/// </summary>
		protected virtual bool Save()
		{
			if(ReadOnly)
				return false;

			// Event-script fields are written only when scripting is available and the panel was
			// enabled. A failed SaveScript does not stop the save from returning true.
			if(_object != null && PWApplication.F_EventScripting && pnEventScript.Enabled)
			{
				_object.EventEnabled = ckEventScript.Checked;

				if(ckEventScript.Checked)
					SaveScript();
			}

			return true;
		}

		/// <summary>
		/// Returning true lets Cancel close the dialog; an override can return false to keep it
		/// open.
		/// </summary>
		protected virtual bool Cancel()
		{
			return true;
		}

		/// <summary>
		/// Centers on _parent. For example, a parent of 800x600 at (100,50) and this 386x442 dialog
		/// give (100+207, 50+79) = (307,129).
		/// </summary>
		protected virtual void SettingsPopup_Load(object sender, System.EventArgs e)
		{
			if(DesignMode)
				return;

			Point p = _parent.Location;

			this.Location = new Point(p.X + (_parent.Size.Width  - this.Size.Width)/2, 
							 	      p.Y + (_parent.Size.Height - this.Size.Height)/2);
			// A dialog opened from another settings dialog is offset so both stay visible.
			if(_parent is SettingsPopup)
				Location = new Point(Location.X + 30, Location.Y + 10);

			foreach(Control ch in pnEventTypes.Controls)
			{
				if(ch.Name.StartsWith("ckEventType"))
					_ckEventTypes.Add(ch as PWCheckBox);
			}

			// Child controls docked Left are added in reverse visual order, so reversing makes
			// index 0 the leftmost box (ckEventType1), matching the order of the list from
			// PWCore.GetEventTypes.
			_ckEventTypes.Reverse();

			EnableEventScript();
		}

		/// <summary>
		/// Runs on each change to Visible; only the shown case needs work.
		/// </summary>
		private void SettingsPopup_VisibleChanged(object sender, System.EventArgs e)
		{
			if(DesignMode)
				return;

			if(Visible)
			{
				// The form stays disabled with a wait cursor until the timer tick fills it. That
				// lets the dialog paint before FillForm runs.
				pnMain.Enabled = false;
				tmOpener.Start();

				Util.SetWaitCursor(true);
			}
		}

		private void btDefaults_Click(object sender, System.EventArgs e)
		{
			SetToDefaults();
		}

		private void btSave_Click(object sender, System.EventArgs e)
		{
			if(Save())
			{
				DialogResult = DialogResult.OK;
				Close();
			}
		}

		/// <summary>
		/// Closes without setting DialogResult to OK, so ShowSettings reports false.
		/// </summary>
		private void btCancel_Click(object sender, System.EventArgs e)
		{
			if(Cancel())
				this.Close();
		}

		/// <summary>
		/// Zero means the designer heights have not been recorded yet; it serves only as that flag.
		/// </summary>
		int _settingDialogHeight = 0;
		/// <summary>
		/// Full height of the event panel with the script group shown, 90 in the designer.
		/// </summary>
		int _eventPanelHeight = 0;
		// The height last given to the event panel: Mono's layout puts a hidden docked panel back
		// to its designer height, so the panel's own Height is no measure of what it takes.
		int _eventPanelShownHeight = 0;

		private void tmOpener_Tick(object sender, System.EventArgs e)
		{
			if(DesignMode)
				return;

			// Stopped first so the timer fires only once per showing.
			tmOpener.Stop();

			FillForm();
			pnMain.Enabled = true;
			Util.SetWaitCursor(false);
		}

		private void ckEventScript_CheckedChanged(object sender, System.EventArgs e)
		{
			// The first call records the designer heights so later toggles can restore the full
			// event panel after it has been collapsed.
			if(_settingDialogHeight == 0)
			{
			    _settingDialogHeight = Height;
			    _eventPanelHeight = _eventPanelShownHeight = pnEventScript.Height;
			}

			pnEventScript.Visible = _object != null && PWApplication.F_EventScripting;

			// With the designer sizes, 442 - 90 = 352 is the height of everything except the event
			// panel.
			int settingsPanelHeight = Height - _eventPanelShownHeight;

			gbEventScript.Enabled = !ReadOnly && ckEventScript.Checked;
			gbEventScript.Visible = ckEventScript.Checked;

			// Unchecked collapses the panel to just the check box (its Top + Height). Checked
			// restores the recorded full height, and a hidden panel takes 0. The dialog height
			// follows, so the settings area keeps its size.
			int newHeight = pnEventScript.Visible ? (ckEventScript.Checked ? _eventPanelHeight : ckEventScript.Top + ckEventScript.Height) : 0;

			// Continuing the example: unchecked gives 0 + 17 = 17 and a dialog of 369, checked
			// again gives 90 and 442, and a hidden panel gives 352.
			pnEventScript.Height = _eventPanelShownHeight = newHeight;
			Height = settingsPanelHeight + newHeight;
		}

		/// <summary>
		/// The base class passes null, which hides the event-script panel; an override can pass its
		/// own object instead.
		/// </summary>
		public virtual void EnableEventScript()
		{
			SetEventScript(null);
		}

		/// <summary>
		/// Expects Load to have collected _ckEventTypes first; with an empty list no event types
		/// are shown.
		/// </summary>
		public void SetEventScript(PWClassObject obj)
		{
			_object = obj;

			if(obj != null && PWApplication.F_EventScripting)
			{
				List<string> lst = PWCore.GetEventTypes(obj);

				if(lst != null)
				{
					if(lst.Count > 0)
					{
						tbEventScript.Text = _object.EventScriptFile;
						// Runs the stored name through GetScriptName so a bare name stored earlier
						// gets the ".pte" extension both in the box and on the object.
						_object.EventScriptFile = GetScriptName();

						// Stored types are compared with the keys below to set each box's initial
						// check state.
						List<string> evts = new List<string>(_object.EventTypes.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries));

						int i;

						// Only as many event types as there are check boxes (four) are shown. Any
						// extra types in the list are ignored, and unused boxes stay hidden.
						for(i = 0; i < _ckEventTypes.Count && i < lst.Count; i++)
						{
							string item = lst[i];
							// Each entry is "key=caption". The key goes into Tag and into
							// EventTypes, and the caption is displayed. An entry without '=' would
							// fail at itm[1].
							string[] itm = item.Split(new char[] { '=' });

							PWCheckBox ck = _ckEventTypes[i];

							ck.Visible = true;
							ck.Tag = itm[0];
							ck.Checked = evts.Contains(itm[0]);
							ck.Text = itm[1];
						}
					}
				}
			}

			if(_object != null)
			{
				ckEventScript.Checked = _object.EventEnabled;
			    // Setting Checked to a value it already has raises no CheckedChanged, so the
			    // layout is run explicitly for the unchecked case. A newly checked box triggers it
			    // through the event.
			    if(!_object.EventEnabled)
			        ckEventScript_CheckedChanged(null, null);
			}
			else
			{
				_object = null;
				ckEventScript.Checked = false;
				ckEventScript_CheckedChanged(null, null);
			}
		}

		/// <summary>
		/// Creates the scripts folder first so the file dialog can open in it; if that fails, the
		/// error is shown and nothing is selected.
		/// </summary>
		private void btSelectEventScript_Click(object sender, System.EventArgs e)
		{
			try
			{
				PWFile.CreatePath(PWApplication.EventScriptsRootFolder);
			}
			catch (IOException ex)
			{
				PWMessageBox.Show(this, String.Format("{0}: '{1}'\n{2}", _T("{An error occured}"), PWApplication.EventScriptsRootFolder, ex.Message), MessageBoxButtons.OK, MessageBoxIcon.Error);

				return;
			}

			ofSelectScript.DefaultExt = ".pte";
			ofSelectScript.Filter = _T("{Script files (*.pte)|*.pte}");
			ofSelectScript.CheckPathExists = true;
			// Only existing files can be picked; new scripts are named by typing into the box.
			ofSelectScript.CheckFileExists = true;
			ofSelectScript.InitialDirectory = PWApplication.EventScriptsRootFolder;
			ofSelectScript.Title = _T("{Select script}");

			// Only paths inside the scripts root are accepted, and they are stored relative to it.
			// This repeats the FileOk check, which compares lower-cased strings.
			if(ofSelectScript.ShowDialog(this) == DialogResult.OK && ofSelectScript.FileName.StartsWith(PWApplication.EventScriptsRootFolder, StringComparison.CurrentCultureIgnoreCase))
				tbEventScript.Text = ofSelectScript.FileName.Substring(PWApplication.EventScriptsRootFolder.Length);
		}

		private void ofSelectScript_FileOk(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Cancelling keeps the file dialog open so the user must pick a file under the scripts
			// root.
			if(!ofSelectScript.FileName.ToLower().StartsWith(PWApplication.EventScriptsRootFolder.ToLower()))
				e.Cancel = true;
		}

		private void btEventScriptTest_Click(object sender, System.EventArgs e)
		{
			// Writes the current script and event selection first so the test runs against what is
			// shown in the dialog.
			SaveScript();

			// Runs whether or not SaveScript succeeded.
			EventScriptTestPopup.ShowSettings(this, _object);
		}

		public string CurrentSelectedScript
		{
			get
			{
				// Reading this also normalizes the text in the box.
				return GetScriptName();
			}
		}
		private void tbEventScript_TextChanged(object sender, System.EventArgs e)
		{
			// The designer starts the button disabled; it is enabled only while the box holds a
			// non-blank name.
			btEventScriptTest.Enabled = tbEventScript.Text.Trim().Length > 0;
		}
	}
}
