// STAND-IN entry: starts the AC-215 panel simulator (and, with --modem, the modem stand-in) by hand.
//   mono Ac215Simulator.exe [port] [panelIds=1] [--modem DEVICE]
using System;
using System.Linq;

namespace Stubs.Ac215
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			int port = args.Length > 0 && int.TryParse(args[0], out int p) ? p : 5215;
			string ids = args.Length > 1 && !args[1].StartsWith("--") ? args[1] : "1";
			int m = Array.IndexOf(args, "--modem");
			using (var sim = new Ac215PanelSimulator())
			{
				foreach (int id in ids.Split(',').Select(int.Parse)) sim.Network.Add(id);
				sim.Network.RequestReceived += r => Console.WriteLine(r);
				sim.Start(port);
				Console.WriteLine($"AC-215 panels {ids} on 127.0.0.1:{sim.Port}");
				ModemStandIn modem = m >= 0 && m + 1 < args.Length ? new ModemStandIn(args[m + 1], sim.Network) : null;
				if (modem != null) Console.WriteLine("Modem on " + args[m + 1]);
				Console.WriteLine("Enter to stop.");
				Console.ReadLine();
				modem?.Dispose();
			}
			return 0;
		}
	}
}
