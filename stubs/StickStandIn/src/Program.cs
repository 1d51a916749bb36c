// Stand-in for the USB stick and its modules (a device these machines lack): listens on 127.0.0.1 and
// plays the stick with a Circle+, two Circles, a sleeping Switch, a Sense and a Scan, answering the IO
// stack's requests from each module's state. Start: mono StickStandIn.exe PORT [-v]; the programs reach
// it through the port name tcp://127.0.0.1:PORT listed in PWSettings.ComPortNames.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace StickStandIn
{
	internal static class Program
	{
		public static bool Verbose;

		private static int Main(string[] args)
		{
			int port;
			if (args.Length < 1 || !int.TryParse(args[0], out port))
			{
				Console.Error.WriteLine("usage: StickStandIn.exe PORT [-v]");
				return 2;
			}
			Verbose = Array.IndexOf(args, "-v") >= 0;
			var stick = new Stick();
			var listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			Console.WriteLine("StickStandIn listening on 127.0.0.1:" + port);
			while (true)
			{
				TcpClient client = listener.AcceptTcpClient();
				client.NoDelay = true;
				// One network: a new connection (the port opened again) takes over the stick.
				new Thread(new Session(client, stick).Run) { IsBackground = true }.Start();
			}
		}
	}
}
