using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using NorlaVan;
using Module = NorlaVan.Module;
using Valnelix.Dal;
using Valnelix.IO.DataTypes;
using Valnelix.Settings;
using Valnelix.UI.Controls;
using Xunit;

namespace Valnelix.Tests.Diag
{
	/// <summary>
	/// The stick stand-in on a free loopback port, named in PWSettings.ComPortNames as the diagnostics
	/// program takes it, and the program's main window. The port is selected once, as the user does it.
	/// </summary>
	public class DiagFixture : IDisposable
	{
		private readonly Process _standIn;
		public readonly string PortName;
		public readonly MainForm Form;
		private bool _selected;

		public DiagFixture()
		{
			_standIn = Valnelix.Tests.Stick.StickFixture.StartStandIn(out PortName);
			PWSettings.AdminMode = true;
			Form = new MainForm();
			Form.Show();
		}

		/// <summary>"..." lists the ports, then the stand-in's port is picked in the combo.</summary>
		public void SelectPort()
		{
			// xUnit creates DiagTests once per test, but the fixture only once, so only the first
			// call selects the port.
			if (_selected) return;
			Handler("btListPorts_Click");
			PWComboBox combo = Field<PWComboBox>("cbComPorts");
			combo.SelectedIndex = combo.Items.Cast<Valnelix.Util.PWItem>().ToList().FindIndex(i => PortName.Equals(i.Key));
			Handler("cbComPorts_DropDownClosed");
			_selected = true;
		}

		public T Field<T>(string name)
		{
			// Controls are looked up by their private field name. After a rename GetField returns
			// null and this line throws.
			return (T)typeof(MainForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);
		}

		public void Handler(string name)
		{
			// The handler is called as the UI would call it, with the form as sender and empty
			// event args.
			typeof(MainForm).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Form, new object[] { Form, EventArgs.Empty });
		}

		/// <summary>Runs the window's timers until the condition holds.</summary>
		public static bool WaitFor(Func<bool> condition, int seconds)
		{
			// Application.DoEvents lets the form's timers and callbacks run on this thread while
			// it polls every 50 ms. The method returns false on timeout, so the caller's assertion
			// can report the failure.
			DateTime end = DateTime.Now.AddSeconds(seconds);
			while (!condition())
			{
				if (DateTime.Now > end) return false;
				Application.DoEvents();
				Thread.Sleep(50);
			}
			return true;
		}

		public void Dispose()
		{
			// A failure to close the network is swallowed so that the rest of the cleanup still
			// runs.
			try { NorlaVan.Core.CloseNetwork(PortName); } catch (Exception) { }
			Form.Dispose();
			PWSettings.ComPortNames.Remove(PortName);
			if (!_standIn.HasExited) _standIn.Kill();
			_standIn.Dispose();
		}
	}

	/// <summary>
	/// ListDBAsksTheModulesOfTheStoredNetwork swaps the data source, so these tests must not run
	/// alongside the Dal tests.
	/// </summary>
	[Collection("Database")]
	public class DiagTests : IClassFixture<DiagFixture>
	{
		private const string Stick = "0012A1000000B200";
		private const string Circle = "0012A1000000B202";
		private readonly DiagFixture _f;

		public DiagTests(DiagFixture f)
		{
			_f = f;
			_f.SelectPort();
		}

		private Module OnlineCircle()
		{
			// The MAC is parsed as hex into the 64-bit id.
			Module mod = Module.Get(NorlaVan.Core._ionetw.AddModuleByMacId(Convert.ToUInt64(Circle, 16)));
			// Module info is only asked for when the Circle is not yet online from an earlier
			// test.
			if (!mod.IsOnline) Assert.True(Cmd.RequestModuleInfoAndWait(mod, 2).IsSuccess, "the Circle answers its module info");
			return mod;
		}

		[Fact]
		public void SelectingThePortOpensTheStickNetwork()
		{
			PWComboBox combo = _f.Field<PWComboBox>("cbComPorts");
			// "00B200" is the last six hex digits of the stick's MAC.
			Assert.Contains(combo.Items.Cast<Valnelix.Util.PWItem>(), i => i.Title == "00B200:" + _f.PortName);
			Assert.NotNull(NorlaVan.Core._ionetw);
			Assert.True(NorlaVan.Core._ionetw.StackIsUp);
			Assert.True(_f.Field<Button>("btListNC").Enabled);
			Assert.True(Module.Get(Stick).IsOnline);
		}

		[Fact]
		public void ListNCShowsEveryNodeOfTheCoordinator()
		{
			_f.Handler("btStart_Click");
			PWListView lv = _f.Field<PWListView>("lvModules");
			Assert.True(DiagFixture.WaitFor(() => lv.Items.Count >= 7, 60), "rows: " + lv.Items.Count);
			Assert.True(lv.Items.ContainsKey("0012A1000000B206"));
		}

		[Fact]
		public void ModuleInfoFillsTheCircleRow()
		{
			Module mod = OnlineCircle();
			Assert.Equal((int)PWModuleType.Circle, mod.Type);
			Assert.NotEqual(DateTime.MinValue, mod.FirmwareDate);
			// Info is followed by calibration and power, and a clock request.
			Assert.True(DiagFixture.WaitFor(() => mod.PowerInfo != null && mod.CalibrationInfo != null && mod.Clock != DateTime.MinValue, 20));
			Assert.True(mod.PowerInfo.WattUsage8S > 0);
			// The value is formatted with one decimal, as the list view shows it.
			string usage = string.Format("{0:0.0}", mod.PowerInfo.WattUsage8S);
			PWListView lv = _f.Field<PWListView>("lvModules");
			Assert.True(DiagFixture.WaitFor(() => lv.Items.ContainsKey(Circle) && lv.Items[Circle].SubItems["usage"].Text == usage, 5));
			Assert.Equal("NR", lv.Items[Circle].SubItems["type"].Text);
		}

		[Fact]
		public void SwitchOffAndOnMovesTheRelay()
		{
			Module mod = OnlineCircle();
			Cmd cmd = Cmd.SwitchModule(mod, false, 2);
			Assert.True(cmd.Wait(3000));
			// Switching off opens the relay.
			Assert.True(mod.RelayOpen);
			cmd = Cmd.SwitchModule(mod, true, 2);
			Assert.True(cmd.Wait(3000));
			Assert.False(mod.RelayOpen);
		}

		[Fact]
		public void RetrieveShowsTheLogOfTheModule()
		{
			Module mod = OnlineCircle();
			using (LogDump dump = new LogDump(mod))
			{
				dump.Show();
				// A fresh control replaces udCount so that two blocks are asked for.
				typeof(LogDump).GetField("udCount", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(dump, new NumericUpDown { Minimum = 1, Value = 2 });
				typeof(LogDump).GetMethod("btStart_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(dump, new object[] { dump, EventArgs.Empty });
				ListView lv = (ListView)typeof(LogDump).GetField("lvLog", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dump);
				Assert.True(DiagFixture.WaitFor(() => lv.Items.Count >= 8, 30), "log rows: " + lv.Items.Count);
				Assert.Contains(lv.Items.Cast<ListViewItem>(), i => i.SubItems[2].Text.Length > 0);
				// The rows are those of the blocks asked for, from the start block on.
				NumericUpDown start = (NumericUpDown)typeof(LogDump).GetField("udStart", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dump);
				Assert.Equal(start.Value.ToString(), lv.Items[0].Text);
			}
		}

		[Fact]
		public void ResetGoesThroughTheInfoThread()
		{
			Module mod = OnlineCircle();
			// The reset is only handled by the info thread, which is started here if no earlier
			// test started it.
			if (!NorlaVan.Core._getNodeInfoThreadIsRunning) NorlaVan.Core.StartNodeInfoThread();
			NorlaVan.Core.ResetModule(mod, 1);
			Assert.True(DiagFixture.WaitFor(() => mod.LastAction == "Reset", 20));
		}

		[Fact]
		public void ListDBAsksTheModulesOfTheStoredNetwork()
		{
			string folder = Path.Combine(Path.GetTempPath(), "valnelix-diag-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			try
			{
				// The data source is closed before the path changes. It is closed again in finally
				// so the folder can be deleted.
				PWClassObject.CloseDataSource();
				PWSettings.DatabasePath = Path.Combine(folder, "EnergyManagerData.db3");
				File.Copy(Path.Combine(Valnelix.Tests.Dal.TestDatabase.Root, "bin", "DB", "empty.db3"), PWSettings.DatabasePath);
				Valnelix.Core.PWCore.InitDatabase();
				PWNetwork netw = PWNetwork.Get(0);
				netw.Name = "Home";
				netw.Store();
				PWModule mc = PWModule.Get(0);
				mc.MACAddress = Stick;
				mc.Type = PWModule.TYPE_MC;
				mc.Store();
				netw.AddModule(mc);
				PWModule circle = PWModule.Get(0);
				circle.MACAddress = "0012A1000000B203";
				circle.Type = PWModule.TYPE_NR;
				circle.Store();
				netw.AddModule(circle);

				// A contact dated at or after `before` shows the module was reached by this click.
				DateTime before = DateTime.Now;
				_f.Handler("btListDB_Click");
				Module mod = Module.Get("0012A1000000B203");
				Assert.NotNull(mod);
				Assert.True(DiagFixture.WaitFor(() => mod.LastContact >= before, 30));
			}
			finally
			{
				PWClassObject.CloseDataSource();
				Directory.Delete(folder, true);
			}
		}

		[Fact]
		public void ASleepingSenseIsResetAndReadWhenItAnnouncesItself()
		{
			Module mod = Module.Get(NorlaVan.Core._ionetw.AddModuleByMacId(0x0012A1000000B205));
			if (!NorlaVan.Core._getNodeInfoThreadIsRunning) NorlaVan.Core.StartNodeInfoThread();
			// The module is put in _SedResetList, so the reset waits until the sleeping module
			// announces itself.
			NorlaVan.Core.ResetModule(mod, 5);
			Assert.Contains(mod, NorlaVan.Core._SedResetList);
			NorlaVan.Core.AddLogModule(mod, 0, 1);
			NorlaVan.Core.StartNodeLogThread();
			try
			{
				Assert.True(DiagFixture.WaitFor(() => mod.LastAction == "Reset", 30), "reset on its announce");
				Assert.True(DiagFixture.WaitFor(() => mod.ReceivedLogEntries.Count > 0, 30), "log read while awake");
				Assert.IsType<LogSenseEntry>(mod.ReceivedLogEntries.Peek()[0]);
			}
			finally
			{
				// This runs even when a wait fails.
				NorlaVan.Core.AddLogModule(mod, -1, 0);
			}
		}

		[Fact]
		public void EraseStartsTheLogAgain()
		{
			Module mod = OnlineCircle();
			// The log index is above zero first, so the return to zero after the erase can be
			// seen.
			Assert.True(mod.LogIndex > 0);
			Cmd cmd = Cmd.EraseModuleLog(mod, 2);
			Assert.True(cmd.Wait(3000));
			// The log index is read from fresh module info.
			Assert.True(Cmd.RequestModuleInfoAndWait(mod, 2).IsSuccess);
			Assert.Equal(0, mod.LogIndex);
		}
	}
}
