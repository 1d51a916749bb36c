using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Valnelix.IO;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;
using Valnelix.IO.Results;
using Valnelix.IO.Results.Flash;
using Valnelix.Settings;
using Xunit;

namespace Valnelix.Tests.Stick
{
	/// <summary>Starts the stick stand-in on a free loopback port, opens the network on it, and stops both.</summary>
	public class StickFixture : IDisposable
	{
		private readonly Process _standIn;
		public readonly string PortName;
		public readonly PWNetworkInterface Network;

		public StickFixture()
		{
			_standIn = StartStandIn(out PortName);
			Network = PWNetworks.Instance.OpenPWNetworkInterface(PWSettings.ComPortNames.Last(), PWSendingMode.Serial);
		}

		/// <summary>
		/// Starts the stand-in on a free loopback port and adds its port name to the settings' port
		/// names, where the programs take the stick's port from.
		/// </summary>
		public static Process StartStandIn(out string portName)
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StickStandIn.exe");
			Process standIn = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + port) { UseShellExecute = false, RedirectStandardOutput = true });
			Assert.Contains("listening", standIn.StandardOutput.ReadLine());
			portName = "tcp://127.0.0.1:" + port;
			// The name goes last in the list, which is where the fixture's constructor takes it
			// from.
			PWSettings.ComPortNames.Add(portName);
			return standIn;
		}

		public void Dispose()
		{
			try { Network.CloseSerialPort(); } catch (Exception) { }
			PWSettings.ComPortNames.Remove(PortName);
			if (!_standIn.HasExited) _standIn.Kill();
			_standIn.Dispose();
		}

		/// <summary>Sends a request and waits for its final state (success, timeout, error).</summary>
		public static PWCommandResultEventArgs Run(Func<PWCommandResultHandler, ulong> send, int seconds = 30)
		{
			PWCommandResultEventArgs last = null;
			var done = new ManualResetEvent(false);
			send((sender, handle, e) =>
			{
				last = e;
				if (e.CommandState == PWCommandState.Success || e.CommandState == PWCommandState.Timeout || e.CommandState == PWCommandState.Error)
					done.Set();
			});
			// If no final state comes in time, the test fails here instead of waiting forever.
			Assert.True(done.WaitOne(seconds * 1000), "the request ends");
			return last;
		}
	}

	// With the IO tests, one after another: they share the IO stack's singletons.
	[Collection("IO")]
	public class StickStandInTests : IClassFixture<StickFixture>
	{
		private readonly StickFixture _f;

		public StickStandInTests(StickFixture f)
		{
			_f = f;
		}

		private PWModuleInterface Circle(int n)
		{
			// Circles are ordered by MacId, so the same n picks the same module on every call.
			// ElementAt throws when there are fewer than n + 1 Circles.
			return Nodes().Where(m => m.ModuleType == PWModuleType.NR).OrderBy(m => m.MacId).ElementAt(n);
		}

		/// <summary>The Circle+'s table of nodes, each read for its module info.</summary>
		private List<PWModuleInterface> Nodes()
		{
			PWModuleInterface nc = _f.Network.NCModule;
			if (nc.ModuleInfo == null)
				Assert.Equal(PWCommandState.Success, StickFixture.Run(h => nc.SendModuleInfoRequest(null, h, PWRequestPriority.High)).CommandState);
			// Populating the table gets 60 s instead of the default 30.
			var e = StickFixture.Run(h => ((PWNCInterface)nc.Specialized).SendPopulateModulesRequest(null, h, PWRequestPriority.High), 60);
			Assert.Equal(PWCommandState.Success, e.CommandState);
			var nodes = new List<PWModuleInterface>();
			foreach (var item in ((PWPopulateCommandResult)e.CommandResult).ModuleTable)
			{
				PWModuleInterface m = _f.Network.GetModuleByMacId(item.Value);
				// Sleeping nodes answer when they next wake.
				for (int i = 0; i < 3 && m.ModuleInfo == null; i++)
					StickFixture.Run(h => m.SendModuleInfoRequest(null, h, PWRequestPriority.High));
				// A node that still has no module info after three requests is kept in the list
				// all the same.
				nodes.Add(m);
			}
			return nodes;
		}

		[Fact]
		public void OpensTheNetworkAndDiscoversTheNodes()
		{
			Assert.True(_f.Network.StackIsUp);
			Assert.Equal(_f.PortName, _f.Network.PortName);
			Assert.NotNull(_f.Network.NCModule);
			List<PWModuleInterface> nodes = Nodes();
			// Five entries: the two Circles and the three sleeping nodes checked below. The
			// Circle+ itself is not among them.
			Assert.Equal(5, nodes.Count);
			Assert.Equal(PWModuleType.NC, _f.Network.NCModule.ModuleType);
			Assert.Equal(2, nodes.Count(m => m.ModuleType == PWModuleType.NR));
			// The sleeping ones answered when they woke.
			Assert.Equal(new List<PWModuleType> { PWModuleType.SEDSwitch, PWModuleType.SEDSense, PWModuleType.SEDScan },
				nodes.Where(m => m.ModuleType != PWModuleType.NR).Select(m => m.ModuleType).OrderBy(t => (int)t).ToList());
		}

		[Fact]
		public void ReadsAModulesInfo()
		{
			PWModuleInterface circle = Circle(0);
			var e = StickFixture.Run(h => circle.SendModuleInfoRequest(null, h, PWRequestPriority.High));
			Assert.Equal(PWCommandState.Success, e.CommandState);
			var info = (PWModuleInfoResult)e.CommandResult;
			Assert.Equal(circle.MacId, info.Module.MacId);
			Assert.Equal(PWModuleType.NR, info.ModuleType);
			Assert.Equal(PWBasicModuleHz.Hz50, info.Hz);
			// 0x44000 is where the log area begins. The same base is used to index log entries in
			// ReadsLogEntries.
			Assert.True(info.Flash >= 0x44000, "the log address lies in the log area");
			Assert.True(info.Timestamp.HasValue);
			Assert.InRange(info.YearMonthMinute.Value, DateTime.UtcNow.AddMinutes(-2), DateTime.UtcNow.AddMinutes(1));
		}

		[Fact]
		public void SwitchesARelayOffAndOn()
		{
			PWModuleInterface circle = Circle(0);
			var nr = (PWNRInterface)circle.Specialized;
			foreach (bool open in new[] { true, false })
			{
				var e = StickFixture.Run(h => nr.SendSetRelayPositionRequest(null, h, PWRequestPriority.High, open));
				Assert.Equal(PWCommandState.Success, e.CommandState);
				// The module now reports the new position.
				e = StickFixture.Run(h => circle.SendModuleInfoRequest(null, h, PWRequestPriority.High));
				Assert.Equal(open, ((PWModuleInfoResult)e.CommandResult).RelayOpen);
			}
		}

		[Fact]
		public void ReadsTheClockAndThePowerInformation()
		{
			PWModuleInterface circle = Circle(0);
			var nr = (PWNRInterface)circle.Specialized;
			var e = StickFixture.Run(h => nr.SendGetClockInfoRequest(null, h, PWRequestPriority.High));
			Assert.Equal(PWCommandState.Success, e.CommandState);
			var clock = (PWClockInfoResult)e.CommandResult;
			Assert.InRange(clock.ClockInfo.Value, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1));

			var nc = (PWNCInterface)_f.Network.NCModule.Specialized;
			e = StickFixture.Run(h => nc.SendGetRTCClockInfoRequest(null, h, PWRequestPriority.High));
			Assert.Equal(PWCommandState.Success, e.CommandState);
			// The Circle+'s real-time clock keeps the date as well.
			Assert.InRange(((PWClockInfoResult)e.CommandResult).ClockInfo.Value, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1));

			// Power needs the calibration first.
			e = StickFixture.Run(h => nr.SendModuleCalibrationInfoRequest(null, h, PWRequestPriority.High));
			Assert.Equal(PWCommandState.Success, e.CommandState);
			Assert.NotNull(nr.Calibration);
			e = StickFixture.Run(h => nr.SendPowerMeterInfoRequest(null, h, PWRequestPriority.High));
			Assert.Equal(PWCommandState.Success, e.CommandState);
			Assert.True(((PWPowerMeterInfoResult)e.CommandResult).WattUsage8S > 0, "the switched-on Circle draws power");
		}

		[Fact]
		public void ReadsLogEntries()
		{
			PWModuleInterface circle = Circle(0);
			var nr = (PWNRInterface)circle.Specialized;
			if (circle.ModuleInfo == null)
				StickFixture.Run(h => circle.SendModuleInfoRequest(null, h, PWRequestPriority.High));
			// The entry before the one being written now is full.
			int index = (int)((circle.ModuleInfo.Flash - 0x44000) >> 5) - 1;
			// Each log entry is 32 bytes holding four 8-byte records. For example, Flash 0x44060
			// gives (0x60 >> 5) - 1 = 2, the entry at 0x44040.
			var e = StickFixture.Run(h => nr.SendPowerMeterLogRequest(null, h, PWRequestPriority.High, (ushort)index));
			Assert.Equal(PWCommandState.Success, e.CommandState);
			var log = (PWCircleLogDataResult)e.CommandResult;
			Assert.Equal(4, log.LogData.Count);
			for (int i = 0; i < 4; i++)
			{
				// Record i of entry index lies at 0x44000 + index * 32 + i * 8.
				Assert.Equal((uint)(0x44000 + index * 32 + i * 8), log.LogData[i].FlashAddress);
				Assert.Equal(0, log.LogData[i].YearMonthMinute.Value.Minute);
				Assert.False(log.LogData[i].SuspectedError);
			}
			// Records fall on the hour, one hour apart, so four records span three hours.
			Assert.Equal(TimeSpan.FromHours(3), log.LogData[3].YearMonthMinute.Value - log.LogData[0].YearMonthMinute.Value);
		}

		[Fact]
		public void ARequestToAModuleThatIsNotThereTimesOut()
		{
			PWModuleInterface ghost = _f.Network.AddModuleByMacId(0x0012A100000000FF);
			var e = StickFixture.Run(h => ghost.SendModuleInfoRequest(null, h, PWRequestPriority.High), 60);
			Assert.Equal(PWCommandState.Timeout, e.CommandState);
		}
	}
}
