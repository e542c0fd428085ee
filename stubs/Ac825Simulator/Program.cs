// Starts the AC-825 panel simulator of ../Ac825PanelSimulator.cs by hand, on 127.0.0.1:
//   mono Ac825Simulator.exe [port]     (default 5000; the server's listener is port + 1)
// It prints each frame it receives and stops on Enter.
using System;
using System.Threading;

namespace Stubs
{
	internal static class Program
	{
		private static void Main(string[] args)
		{
			int port = args.Length > 0 ? int.Parse(args[0]) : 5000;
			using (var panel = new Ac825PanelSimulator(port))
			{
				panel.Start();
				Console.WriteLine("AC-825 simulator on 127.0.0.1:" + port + ", connects back to 127.0.0.1:" + panel.ServerPort + "; Enter stops it.");
				new Thread(() =>
				{
					foreach (var f in panel.Received.GetConsumingEnumerable())
						Console.WriteLine((f.OnEventConnection ? "event conn " : "server conn ") + "seq " + f.Sequence + " cmd 0x" + f.Command.ToString("X2") + " " + BitConverter.ToString(f.Payload));
				}) { IsBackground = true }.Start();
				Console.ReadLine();
			}
		}
	}
}
