using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;
using Brarenix.Musketeer.Shared.Net_Remoting;
using Stubs.Ac215;
using Xunit;

namespace Server.Tests
{
	/// <summary>
	/// What the network and engine tests share: waiting for a condition, the networks of earlier
	/// tests taken out of the database, an AC-215 network to the panel simulator and its panels
	/// stored through the facade as a client stores them, two free ports for an AC-825 panel, and
	/// a client of the server's events.
	/// </summary>
	public abstract class NetworkTestsBase
	{
		protected readonly DatabaseFixture db;

		protected NetworkTestsBase(DatabaseFixture db)
		{
			this.db = db;
		}

		protected static bool Wait(Func<bool> cond, int ms = 8000)
		{
			var sw = Stopwatch.StartNew();
			while (sw.ElapsedMilliseconds < ms)
			{
				if (cond()) return true;
				Thread.Sleep(50);
			}
			return cond();
		}

		/// <summary>
		/// Networks and HLX panels of earlier tests are taken out of the database, so the engine
		/// loads only this test's.
		/// </summary>
		protected void RemoveNetworks()
		{
			foreach (BaseNetworkInfo net in db.DB.GetNetworks() ?? new BaseNetworkInfo[0])
				db.DB.DeleteNetwork(net.ID);
			foreach (AbstractHlxPanelInfo hlx in db.DB.GetHlxPanelInfos() ?? new AbstractHlxPanelInfo[0])
				db.DB.DeleteHlxPanelInfo(hlx.ID);
		}

		/// <summary>
		/// An AC-215 network of type SIP to the simulator.
		/// </summary>
		protected NetworkInfo Ac215Network(Ac215PanelSimulator sim)
		{
			return (NetworkInfo)db.DB.InsertNetwork(new NetworkInfo { tDesc = "AC-215 net", wType = eNetworkType.SIP, wIp1 = 127, wIp4 = 1, iPort = sim.Port, bEnabled = true });
		}

		/// <summary>
		/// An AC-215 panel of the network, by default a relay board (no readers: unlicensed, the
		/// engine disables panels with readers) at address 1; its configuration is then pending in
		/// the download table.
		/// </summary>
		protected PanelInfo Ac215Panel(NetworkInfo net, int address = 1, eACType model = eACType.eApc2Relays, string desc = "Relays")
		{
			var panel = new PanelInfo { tDesc = desc, IdNetwork = net.ID, IdHardware = address, bEnabled = true, bVersionOK = true, tFirmware = "AC215 5.10", wACType = model };
			return (PanelInfo)db.DB.InsertPanel(panel, new bool[8], new bool[8], new PanelFilterInfo[0]);
		}

		/// <summary>
		/// Relays 1 and 2 and inputs 1 and 2 of a panel.
		/// </summary>
		protected void InputsAndOutputs(PanelInfo panel)
		{
			for (int i = 1; i <= 2; i++)
			{
				db.DB.InsertOutput(new InOutInfo { IdPanel = panel.ID, IdInOut = i, tDesc = "Relay " + i });
				db.DB.InsertInput(new InOutInfo { IdPanel = panel.ID, IdInOut = i, tDesc = "Input " + i });
			}
		}

		/// <summary>
		/// A 16-byte AC-215 event record as a panel keeps it: its time, type, sub-type and source,
		/// then its data (bytes 8-15: a card's code, or a user's and a card's slot).
		/// </summary>
		protected static byte[] Ac215Event(DateTime at, byte type, byte subType, byte source, params byte[] data)
		{
			int y = at.Year - 2000;
			var ev = new byte[] { (byte)(((y & 0x70) << 1) | at.Day), (byte)((at.Month << 4) | (y & 0x0F)), (byte)at.Second, (byte)at.Minute, (byte)at.Hour, type, subType, source, 0, 0, 0, 0, 0, 0, 0, 0 };
			Array.Copy(data, 0, ev, 8, data.Length);
			return ev;
		}

		protected int Pending(int panelId)
		{
			return db.DB.GetDownloads("").Count(d => d.IdPanel == panelId);
		}

		/// <summary>
		/// Waits until the engine has loaded and connected the network and sent what was pending
		/// for its panels.
		/// </summary>
		private protected static IAcNetwork Started(int networkId, Func<bool> sent)
		{
			Assert.True(Wait(() => NetworksManager.Instance.IsNetworkExist(networkId)), "network " + networkId + " not loaded");
			IAcNetwork network = NetworksManager.Instance.GetNetwork(networkId);
			// The networks are polled every 10 s. An AC-825 network is registered before its
			// panels are loaded, so its first pass may find no panel and return; it connects on
			// the next pass, and its link is up some seconds after that.
			Assert.True(Wait(() => network.Connected, 20000), "network " + networkId + " not connected");
			Assert.True(Wait(sent, 10000), "configuration of network " + networkId + " not sent");
			return network;
		}

		/// <summary>
		/// Two free ports side by side on 127.0.0.1: the AC-825 panel's and the server's listener
		/// for it (+1).
		/// </summary>
		protected static int FreePortPair()
		{
			for (int i = 0; i < 50; i++)
			{
				var l = new TcpListener(IPAddress.Loopback, 0);
				l.Start();
				int p = ((IPEndPoint)l.LocalEndpoint).Port;
				l.Stop();
				try
				{
					var l2 = new TcpListener(IPAddress.Loopback, p + 1);
					l2.Start();
					l2.Stop();
					return p;
				}
				catch (SocketException)
				{
				}
			}
			throw new InvalidOperationException("no free port pair");
		}

		/// <summary>
		/// A client of the server's events, in this process (registered with RemotingServer).
		/// </summary>
		protected sealed class Client : MarshalByRefObject, ICommClient
		{
			public readonly BlockingCollection<RemotingMessage> Messages = new BlockingCollection<RemotingMessage>();

			/// <summary>
			/// The messages passed over by Next and Take, for the failure text.
			/// </summary>
			public readonly List<string> Seen = new List<string>();

			public void OnEvent(RemotingMessage message)
			{
				Messages.Add(message);
			}

			/// <summary>
			/// Waits for a message that matches (others are passed over), or null after the wait.
			/// </summary>
			public RemotingMessage Next(Func<RemotingMessage, bool> match, int ms = 8000)
			{
				var sw = Stopwatch.StartNew();
				RemotingMessage m;
				while (sw.ElapsedMilliseconds < ms)
				{
					if (Messages.TryTake(out m, 100))
					{
						if (match(m))
							return m;
						Seen.Add(m.EventType + " " + Describe(m.Args));
					}
				}
				return null;
			}

			/// <summary>
			/// The arguments of the first message of this type that match, or null after 5 s.
			/// </summary>
			public TArgs Take<TArgs>(EventType type, Func<TArgs, bool> match = null) where TArgs : EventArgs
			{
				return (TArgs)Next(m => m.EventType == type && m.Args is TArgs args && (match == null || match(args)), 5000)?.Args;
			}

			private static string Describe(EventArgs a)
			{
				if (a is DeviceEventArgs d) return d.Command + " " + d.EntityArr?.Length;
				if (a is SystemEventArgs s) return s.Message?.tEvent + " panel " + s.Message?.IdPanel;
				return a?.GetType().Name;
			}
		}
	}
}
