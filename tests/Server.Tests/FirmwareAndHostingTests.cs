using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Text;
using System.Threading;
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.Net_Remoting;
using Resources;
using Stubs;
using Stubs.Ac215;
using Xunit;

namespace Server.Tests
{
	/// <summary>
	/// Firmware upgrades a client asks for through the facade, carried by the engine
	/// (MainEngine.StartEngine) to the panel simulators on 127.0.0.1; the inputs configuration of
	/// an AC-825 extension board; and the Remoting port of the settings file at a start through
	/// ServerRoot.Main.
	/// </summary>
	[Collection("Database")]
	public sealed class FirmwareAndHostingTests : NetworkTestsBase, IDisposable
	{
		public FirmwareAndHostingTests(DatabaseFixture db) : base(db)
		{
			RemoveNetworks();
		}

		public void Dispose()
		{
			// StopEngine blocks the database and clears its event handlers: started again for
			// the next tests, as the fixture started it.
			db.Start();
			RemoveNetworks();
		}

		/// <summary>
		/// An Intel-hex image of 16-byte lines, line n holding bytes n, n+1, ..., and its end record.
		/// </summary>
		private static string Hex(int lines)
		{
			var hex = new StringBuilder();
			for (int line = 0; line < lines; line++)
			{
				byte[] rec = new byte[20];
				rec[0] = 16; rec[1] = (byte)((line * 16) >> 8); rec[2] = (byte)(line * 16);
				for (int i = 0; i < 16; i++) rec[4 + i] = (byte)(line + i);
				hex.Append(':').Append(BitConverter.ToString(rec).Replace("-", "")).Append(((byte)-rec.Sum(b => b)).ToString("X2")).Append("\r\n");
			}
			return hex.Append(":00000001FF\r\n").ToString();
		}

		/// <summary>
		/// The data of line n of Hex as an AC-215 data block carries it (16 bytes a line from byte 12).
		/// </summary>
		private static byte[] Line(int n)
		{
			return Enumerable.Range(n, 16).Select(i => (byte)i).ToArray();
		}

		/// <summary>
		/// The Firmware folder beside the program, where a client's firmware file name is looked up.
		/// </summary>
		private static string FirmwareFolder
		{
			get { return Path.Combine(Path.GetDirectoryName(typeof(MainEngine).Assembly.Location), "Firmware"); }
		}

		[Fact]
		public void AFirmwareFileInTheFirmwareFolderUpgradesAnAc215AndAnHlxPanel()
		{
			string name = "fw" + Guid.NewGuid().ToString("N");
			Directory.CreateDirectory(FirmwareFolder);
			string hexFile = Path.Combine(FirmwareFolder, name + ".hex"), hlxFile = Path.Combine(FirmwareFolder, name + ".bin");
			File.WriteAllText(hexFile, Hex(10));
			byte[] image = Enumerable.Range(1, 40).Select(i => (byte)i).ToArray();
			File.WriteAllBytes(hlxFile, image);
			using (var sim = new Ac215PanelSimulator())
			using (var hlx = new HlxPanelSimulator())
			{
				SimPanel sp = sim.Network.Add(1);
				sim.Start();
				NetworkInfo net = Ac215Network(sim);
				PanelInfo panel = Ac215Panel(net);
				int hlxId = db.DB.InsertHlxPanelInfo(new HLX40PanelInfo
				{
					tDesc = "Alarm", AuthCode = new byte[] { 0x12, 0x34 }, wType = eHlxNetworkType.IP,
					wIp = new byte[] { 127, 0, 0, 1 }, iPort = hlx.Port, bEnabled = true
				});
				MainEngine.Instance.StartEngine();
				try
				{
					Started(net.ID, () => Pending(panel.ID) == 0);
					Assert.True(Wait(() => hlx.Commands.Count > 0), "HLX panel not polled");

					// The client names the file without its extension (.hex is added).
					db.DB.FirmwareUpdatePanel(panel, name, null, "AC215 5.20");
					Assert.True(Wait(() => sp.FirmwareBlocks.Count == 3, 10000), "blocks sent: " + sp.FirmwareBlocks.Count);
					Assert.Equal(Line(9), sp.FirmwareBlocks[1].Skip(12 + 16).Take(16).ToArray());

					db.DB.StartFirmwareUpgrade(hlxId, name + ".bin", 16);
					Assert.True(Wait(() => hlx.FirmwareImage != null, 10000), "HLX firmware not programmed");
					Assert.Equal(image, hlx.FirmwareImage);
				}
				finally
				{
					MainEngine.Instance.StopEngine();
					File.Delete(hexFile);
					File.Delete(hlxFile);
					if (!Directory.EnumerateFileSystemEntries(FirmwareFolder).Any())
						Directory.Delete(FirmwareFolder);
				}
			}
		}

		[Fact]
		public void AnUpgradeOfADisabledAc215PanelIsProgrammedBeforeItIsReportedDone()
		{
			// A panel the server disabled (as after a configuration mismatch following an
			// upgrade): the upgrade enables it again.
			using (var sim = new Ac215PanelSimulator())
			{
				SimPanel sp = sim.Network.Add(1);
				sim.Start();
				NetworkInfo net = Ac215Network(sim);
				PanelInfo panel = Ac215Panel(net);
				panel.bEnabled = false;
				db.DB.UpdatePanel(panel, false, false);
				var status = new List<eDownloadFirmwareStatus>();
				MainEngine.Instance.StartEngine();
				try
				{
					IAcNetwork network = Started(net.ID, () => true);
					network.FirmwareProgrammingStatus += (s, a) => { lock (status) status.Add(a.GetStatus()); };
					db.DB.FirmwareUpdatePanel(panel, Hex(10), null, "AC215 5.20");
					Assert.True(Wait(() => { lock (status) return status.Contains(eDownloadFirmwareStatus.Succeed) || status.Contains(eDownloadFirmwareStatus.Failed); }, 10000), "upgrade not finished");
					lock (status) Assert.Equal(new[] { eDownloadFirmwareStatus.Start, eDownloadFirmwareStatus.Succeed }, status.ToArray());
					Assert.Single(sim.Network.Received(Ac215Panels.StartProgram));
					Assert.Equal(3, sp.FirmwareBlocks.Count);
				}
				finally
				{
					MainEngine.Instance.StopEngine();
				}
			}
		}

		/// <summary>
		/// An AC-825 network to the simulator with its main panel (its readers are on extension
		/// boards, so it has none of its own), stored through the facade.
		/// </summary>
		private BasePanelInfo Ac825(Ac825PanelSimulator sim, out Ac825NetworkInfo net)
		{
			net = (Ac825NetworkInfo)db.DB.InsertNetwork(new Ac825NetworkInfo { tDesc = "AC-825 net", wType = eNetworkType.SIP, wIp1 = 127, wIp4 = 1, iPort = sim.Port, bEnabled = true });
			var panel = new Ac825PanelInfo { tDesc = "AC-825", IdNetwork = net.ID, IdHardware = Ac825PanelInfo.IdHardware825, bEnabled = true, bVersionOK = true, bDoublePanel = true,
				tFirmware = "ac825v20_945", tBootloader = "BL825v01", wACType = eACType.AC_8250_25 };
			return db.DB.InsertPanel(panel, new bool[8], new bool[8], new PanelFilterInfo[0]);
		}

		/// <summary>
		/// Extension board 2 of the AC-825 panel, at the simulator and stored as a client stores it.
		/// </summary>
		private BasePanelInfo Extension(Ac825PanelSimulator sim, Ac825NetworkInfo net)
		{
			sim.Extensions.Add(new Ac825PanelSimulator.Extension { HardwareId = 2, Type = 1, Firmware = "v1.00" });
			return db.DB.InsertBoardToPanel(new PanelExt825Info { tDesc = "ext2", IdNetwork = net.ID, IdHardware = 2, bEnabled = true, bVersionOK = true,
				tFirmware = "v1.00", tBootloader = "BL825v01", wACType = eACType.AC_8250_25 });
		}

		[Fact]
		public void FirmwareGivenAsContentIsProgrammedBlockByBlockAndAnExtensionUpgradeCarriesTheClientsVersion()
		{
			int port = FreePortPair();
			using (var sim215 = new Ac215PanelSimulator())
			using (var sim825 = new Ac825PanelSimulator(port))
			{
				SimPanel sp = sim215.Network.Add(1);
				sim215.Start();
				sim825.Start();
				NetworkInfo n215 = Ac215Network(sim215);
				PanelInfo p215 = Ac215Panel(n215);
				BasePanelInfo p825 = Ac825(sim825, out Ac825NetworkInfo n825);
				BasePanelInfo ext = Extension(sim825, n825);
				MainEngine.Instance.StartEngine();
				try
				{
					Started(n215.ID, () => Pending(p215.ID) == 0);
					Started(n825.ID, () => Pending(p825.ID) == 0 && Pending(ext.ID) == 0);

					// The image itself (10 lines): two blocks of 8 lines, then the closing block.
					db.DB.FirmwareUpdatePanel(p215, Hex(10), null, "AC215 5.20");
					Assert.True(Wait(() => sp.FirmwareBlocks.Count == 3, 10000), "blocks sent: " + sp.FirmwareBlocks.Count);
					Assert.Equal(Line(0), sp.FirmwareBlocks[0].Skip(12).Take(16).ToArray());
					Assert.Equal(Line(7), sp.FirmwareBlocks[0].Skip(12 + 7 * 16).Take(16).ToArray());
					Assert.Equal(Line(9), sp.FirmwareBlocks[1].Skip(12 + 16).Take(16).ToArray());

					// The extension's image (16 lines: two blocks), closed with the version the
					// client gave (bytes 5 on of the last block message).
					db.DB.FirmwareUpdatePanel(p825, Hex(16), new[] { ext.IdHardware }, "v1.23");
					Func<Ac825PanelSimulator.Frame[]> blocks = () => sim825.Received.ToArray().Where(f => f.Command == (byte)AC215Commands.PROGRAM_AC825_EXTENSION_MESSAGE).ToArray();
					Assert.True(Wait(() => blocks().Length == 3, 15000), "extension blocks sent: " + blocks().Length);
					Assert.Equal("v1.23", Encoding.ASCII.GetString(blocks()[2].Payload, 5, 5));
				}
				finally
				{
					MainEngine.Instance.StopEngine();
				}
			}
		}

		[Fact]
		public void AnAc825PanelWithAnExtensionBoardGetsItsInputsConfiguration()
		{
			int port = FreePortPair();
			using (var sim = new Ac825PanelSimulator(port))
			{
				sim.Start();
				BasePanelInfo main = Ac825(sim, out Ac825NetworkInfo net);
				BasePanelInfo ext = Extension(sim, net);
				db.DB.InsertInput(new InOutInfo { IdPanel = ext.ID, IdInOut = 1, tDesc = "Ext input 1", eType = eInputFunction.InputFunction3 });
				MainEngine.Instance.StartEngine();
				try
				{
					Started(net.ID, () => Pending(main.ID) == 0 && Pending(ext.ID) == 0);
					// The board's 16 inputs (input 1 its own, the rest empty) with the preset of
					// the first half, then those of the second half (preset 1), acknowledged.
					var frames = sim.Received.ToArray().Where(f => f.Command == (byte)AC215Commands.cmdSetInputsConfigurations && f.PanelId == 2).ToArray();
					Assert.Equal(2, frames.Length);
					Assert.Equal(new byte[] { 3, 0, 0x40, 0x96, 0xAF, 0xAF, 0, 0 }, frames[0].Payload.Take(8).ToArray());
					Assert.Equal(new byte[] { 0, 1 }, frames.Select(f => f.Payload[129]).ToArray());
				}
				finally
				{
					MainEngine.Instance.StopEngine();
				}
			}
		}

		/// <summary>
		/// The program started in an application domain of its own, whose statics begin empty as
		/// in a new process (the settings file not read yet, nothing hosted): behind the licence
		/// check in a design-time context (GUIDE decision 3), ServerRoot.Main on its own thread.
		/// </summary>
		private sealed class Program : MarshalByRefObject
		{
			private sealed class DesignTimeContext : LicenseContext
			{
				public override LicenseUsageMode UsageMode { get { return LicenseUsageMode.Designtime; } }
			}

			private Thread main;

			public void Start()
			{
				LicenseManager.CurrentContext = new DesignTimeContext();
				main = new Thread(ServerRoot.Main) { IsBackground = true };
				main.Start();
			}

			public int Clients
			{
				get { return RemotingServer.Instance.ClientCount; }
			}

			/// <summary>
			/// Stops the program once its engine runs (a stop before that is not waited for by
			/// Main's start), as Ctrl+C does; true when Main returned.
			/// </summary>
			public bool Stop()
			{
				Wait(() => MainEngine.Instance.Engine?.IsAlive == true, 10000);
				ServerRoot.Stop = true;
				return main.Join(8000);
			}
		}

		[Fact]
		public void StartedThroughMainTheRemotingChannelListensOnThePortOfTheSettingsFile()
		{
			// The settings file beside the program, as ServerDatabase reads it: this run's
			// database and a Remoting port of its own.
			string file = Path.Combine(Path.GetDirectoryName(new Uri(typeof(ServerDatabase).Assembly.CodeBase).LocalPath), CryptoHelper.LookupString(16872));
			string before = File.Exists(file) ? File.ReadAllText(file) : null;
			int port = HostingFixture.FreePort();
			File.WriteAllLines(file, File.ReadAllLines(db.SettingsFile).Concat(new[] { "RemotingPort=" + port }));
			AppDomain domain = AppDomain.CreateDomain("Program", null, AppDomain.CurrentDomain.SetupInformation);
			try
			{
				var program = (Program)domain.CreateInstanceAndUnwrap(typeof(Program).Assembly.FullName, typeof(Program).FullName);
				program.Start();
				try
				{
					if (ChannelServices.GetChannel("firmware-tests") == null)
						ChannelServices.RegisterChannel(new TcpClientChannel("firmware-tests", null), false);
					var server = (CommServer)Activator.GetObject(typeof(CommServer), "tcp://127.0.0.1:" + port + "/" + CommServer.ObjectUri);
					var client = new Client();
					Assert.True(Wait(() =>
					{
						try { server.Register(client); return true; }
						catch (RemotingException) { return false; }
						catch (SocketException) { return false; }
					}, 10000), "nothing listens on port " + port);
					Assert.Equal(1, program.Clients);
				}
				finally
				{
					Assert.True(program.Stop(), "Main did not return");
				}
			}
			finally
			{
				// The domain is not unloaded: Mono's unload aborts its threads and can crash the
				// test host; the stopped program in it holds no port.
				if (before == null) File.Delete(file); else File.WriteAllText(file, before);
			}
		}
	}
}
