using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;
using Mono.Data.Sqlite;
using Xunit;

namespace Server.Tests
{
	/// <summary>
	/// The hardware (networks, panels and what hangs on them) and the download rows the networks
	/// send to the panels, through ServerDatabase as the program calls it.
	/// </summary>
	[Collection("Database")]
	public class DataLayerHardwareTests
	{
		private readonly DatabaseFixture fixture;

		public DataLayerHardwareTests(DatabaseFixture fixture)
		{
			this.fixture = fixture;
		}

		private ServerDatabase DB
		{
			get { return fixture.DB; }
		}

		/// <summary>
		/// A new enabled TCP network of AC-215 panels.
		/// </summary>
		private BaseNetworkInfo NewNetwork()
		{
			BaseNetworkInfo net = DB.InsertNetwork(new NetworkInfo { tDesc = "Net", wType = eNetworkType.SIP, bEnabled = true, wIp1 = 10, wIp4 = 1, iPort = 1001 });
			Assert.True(net.ID > 0);
			return net;
		}

		private static DownloadInfo[] Jobs(EntityEventArgs e)
		{
			return e.entArr.Cast<DownloadInfo>().ToArray();
		}

		[Fact]
		public void HardwareIsStoredAndEveryChangeOfAPanelIsQueuedForIt()
		{
			var queued = new List<DownloadInfo>();
			var changed = new List<EntitiesChangedEventArgs>();
			EventHandler<EntityEventArgs> onQueued = (s, e) => queued.AddRange(Jobs(e));
			EventHandler<EntitiesChangedEventArgs> onChanged = (s, e) => changed.Add(e);
			DB.DownloadInserted += onQueued;
			DB.EntitiesChanged += onChanged;
			try
			{
				// A network with its daylight settings, listed by type, renamed.
				BaseNetworkInfo net = NewNetwork();
				Assert.False(DB.IsNetworkAddressUnique(new NetworkInfo { wType = net.wType, wIp1 = net.wIp1, wIp4 = net.wIp4, iPort = net.iPort }));
				DB.InsertNetworksDaylight(new NetworksDaylightInfo { ID = net.ID, bEnabled = true, dtStart = new DateTime(2000, 3, 26), dtEnd = new DateTime(2000, 10, 29) });
				net.tDesc = "Lobby";
				DB.UpdateNetwork(net);
				Assert.Contains(DB.GetNetworksByType(eNetworkType.SIP, eAcNetType.Ac215), n => n.ID == net.ID && n.tDesc == "Lobby");
				Assert.Contains(changed, e => e.Type == EntityType.Network && e.Action == EntityAction.Update);

				// A two-reader panel with an event filter: stored with its readers, its
				// configuration and filter queued for its network.
				BasePanelInfo panel = DB.InsertPanel(new PanelInfo { tDesc = "Main", IdNetwork = net.ID, IdHardware = 1, wACType = eACType.eApc2Readers, bEnabled = true },
					null, null, new[] { new PanelFilterInfo { ByteFilter = 1, BitFilter = 3 } });
				Assert.True(panel.ID > 0);
				Assert.Equal(new[] { panel.ID }, DB.GetPanelsByNet(net.ID).Select(p => p.ID));
				Assert.Equal(2, DB.GetFreeHardware(net.ID));
				Assert.Equal(2, DB.GetReadersByPanel(panel.ID).Length);
				Assert.Single(DB.GetFilterByIdPanel(panel.ID));
				Assert.Contains(changed, e => e.Type == EntityType.Panel && e.Action == EntityAction.Insert && e.Entities[0].ID == panel.ID);
				Assert.Contains(queued, d => d.IdNetwork == net.ID && d.IdPanel == panel.ID && d.eCommand == AC215Commands.UpdatePanelConfiguration);
				Assert.Contains(queued, d => d.IdPanel == panel.ID && d.eCommand == AC215Commands.UpdateEventFilter);

				// A door, the reader that opens it, its input and an output, each change queued.
				int door = DB.InsertDoor(new DoorInfo { tDesc = "Front", IdPanel = panel.ID, wDoorNumber = 1, IdOutput = 1 });
				Assert.Contains(queued, d => d.eCommand == AC215Commands.UpdateDoorConfigurations && d.IdRecord == door);
				ReaderInfo reader = DB.GetReaderBySlot(1, panel.ID);
				reader.IdDoor = door;
				DB.UpdateReader(reader);
				Assert.Equal(reader.ID, DB.GetReadersByDoor(door).Single().ID);
				Assert.Contains(queued, d => d.eCommand == AC215Commands.UpdateReader && d.IdRecord == reader.ID);
				DB.InsertInput(new InOutInfo { tDesc = "Front contact", IdPanel = panel.ID, IdInOut = 1 });
				Assert.Equal("Front contact", DB.GetInputByDoorId(door).tDesc);
				Assert.Contains(queued, d => d.eCommand == AC215Commands.UpdateInputsConfigurations && d.IdPanel == panel.ID);
				DB.InsertOutput(new InOutInfo { tDesc = "Front lock", IdPanel = panel.ID, IdInOut = 1 });
				Assert.Equal("Front lock", DB.GetOutputsByPanel(panel.ID).Single().tDesc);

				// Input and output groups: the panel's block of groups is queued.
				int inputGroup = DB.InsertInputGroup(new GroupInfo { tDesc = "Perimeter", IdPanel = panel.ID });
				DB.InsertInputPanel(new InOutPanelInfo { IdPanel = panel.ID, IdInOut = 1, IdInOutGroup = inputGroup });
				Assert.Equal("Front contact", DB.GetInputsByGroup(inputGroup).Single().tDesc);
				Assert.Contains(queued, d => d.eCommand == AC215Commands.UpdateInputGroups && d.iTemp1 == 0);
				int outputGroup = DB.InsertOutputGroup(new GroupInfo { tDesc = "Locks", IdPanel = panel.ID });
				DB.InsertOutputPanel(new InOutPanelInfo { IdPanel = panel.ID, IdInOut = 1, IdInOutGroup = outputGroup });
				Assert.Equal("Front lock", DB.GetOutputsByGroup(outputGroup).Single().tDesc);
				Assert.Contains(queued, d => d.eCommand == AC215Commands.UpdateLinkGroups && d.IdPanel == panel.ID);

				// An event filter of a client computer.
				DB.InsertEventFilter(new EventFilterInfo { IdPanel = panel.ID, tPCName = "Desk" });
				Assert.Equal(panel.ID, DB.GetEventFilters("Desk").Single().IdPanel);
				DB.DeleteEventFilter(panel.ID, "Desk");
				Assert.Empty(DB.GetEventFilters("Desk"));

				// Deleting the input and the panel removes what hangs on them, their jobs and links too.
				DB.UpdateLinksPanel(new LinksPanelInfo { IdPanel = panel.ID, bAlarm = true, wSource = 1 });
				DB.DeleteInput(1, panel.ID);
				Assert.Empty(DB.GetInputsByPanel(panel.ID));
				DB.DeletePanel(panel);
				Assert.Null(DB.GetPanelsById(panel.ID));
				Assert.Empty(DB.GetDoorsByPanel(panel.ID));
				Assert.Empty(DB.GetReadersByPanel(panel.ID));
				Assert.Empty(DB.GetDownloadsByNetwork(net.ID));
				Assert.DoesNotContain(DB.GetLinksPanel(), l => l.IdPanel == panel.ID);

				// Deleting the network removes its daylight settings.
				DB.DeleteNetwork(net.ID);
				Assert.Null(DB.GetNetworkById(net.ID));
				Assert.Null(DB.GetNetworksDaylightById(net.ID));
			}
			finally
			{
				DB.DownloadInserted -= onQueued;
				DB.EntitiesChanged -= onChanged;
			}
		}

		[Fact]
		public void AStateStoredWhileAClientDeletesTheNetworkDoesNotBringItBack()
		{
			// The engine stores a network's state while a client's delete is being written; the
			// state waits for the delete, and the network stays deleted.
			BaseNetworkInfo net = NewNetwork();
			var engine = new Thread(() => DB.UpdateNetworkStatus(net.ID, eNetworkStatus.Normal));
			using (var con = new SqliteConnection("Data Source=" + fixture.DatabaseFile + ";Version=3"))
			{
				con.Open();
				using (var begin = new SqliteCommand("BEGIN IMMEDIATE", con))
					begin.ExecuteNonQuery();
				engine.Start();
				Thread.Sleep(500);
				using (var delete = new SqliteCommand("DELETE FROM Networks WHERE ID = @id; COMMIT", con))
				{
					delete.Parameters.AddWithValue("@id", net.ID);
					delete.ExecuteNonQuery();
				}
			}
			Assert.True(engine.Join(10000), "state not stored");
			Assert.Null(DB.GetNetworkById(net.ID));
		}

		[Fact]
		public void DownloadRowsAreReadDeletedAndMovedAsTheNetworksUseThem()
		{
			BaseNetworkInfo net = NewNetwork();
			BasePanelInfo panel = DB.InsertPanel(new PanelInfo { tDesc = "Gate", IdNetwork = net.ID, IdHardware = 1, wACType = eACType.eApc4Readers_IO, bEnabled = true }, null, null, null);
			DB.DeleteDownloadByPanel(panel.ID);

			// Downloading the panel queues its whole configuration, oldest job first.
			DB.DownloadPanel(panel);
			DownloadInfo[] jobs = DB.GetDownloadsPerPanelByCount(panel.ID, 100);
			Assert.Equal(jobs.Select(d => d.ID).OrderBy(id => id), jobs.Select(d => d.ID));
			Assert.Equal(4, DB.GetDownloadsByCommand(panel.ID, AC215Commands.UpdateReader).Length);
			Assert.Equal(jobs.Length, DB.GetSumDownloadsPerPanel()[panel.ID]);
			Assert.True(DB.GetDownloadsExistsByNetwork(net.ID));
			Assert.Contains(DB.GetDownloads(""), d => d.ID == jobs[0].ID);
			Assert.Equal(DB.GetDownloads("").Count(), DB.GetDownloadsNumber(""));
			Assert.Equal(4, DB.GetDownloads("UpdateReader").Count(d => d.IdPanel == panel.ID));

			// A job the network inserts itself is raised to the engine with its new id.
			DownloadInfo[] raised = null;
			EventHandler<EntityEventArgs> onQueued = (s, e) => raised = Jobs(e);
			DB.DownloadInserted += onQueued;
			try
			{
				DB.InsertDownload(new DownloadInfo(net.ID, panel.ID, AC215Commands.INIT_PANEL, panel.IdHardware));
			}
			finally
			{
				DB.DownloadInserted -= onQueued;
			}
			DownloadInfo init = raised.Single();
			Assert.True(init.ID > jobs.Last().ID);
			Assert.Equal(AC215Commands.INIT_PANEL, DB.GetDownloadsByNetwork(net.ID).Last().eCommand);

			// The panel acknowledges a message: its job is deleted by the message id.
			DB.DeleteDownload(jobs[0].ID);
			Assert.DoesNotContain(DB.GetDownloadsByNetwork(net.ID), d => d.ID == jobs[0].ID);

			// The panel moves to another network: the jobs follow it.
			BaseNetworkInfo other = NewNetwork();
			panel.IdNetwork = other.ID;
			DB.UpdatePanel(panel);
			DB.UpdateDownloadData(-1);
			Assert.False(DB.GetDownloadsExistsByNetwork(net.ID));
			Assert.Equal(jobs.Length, DB.GetDownloadsByNetwork(other.ID).Length);

			// Old jobs are cleared.
			DB.DeleteDownloadsOlderThanDate(DateTime.Now.AddMinutes(1));
			Assert.False(DB.GetDownloadsExistsByNetwork(other.ID));
			DB.DeleteNetwork(net.ID);
			DB.DeleteNetwork(other.ID);
		}

		[Fact]
		public void ADownloadWithoutCommandNetworkOrPanelIsDropped()
		{
			int before = DB.GetDownloadsNumber("");
			bool raised = false;
			EventHandler<EntityEventArgs> onQueued = (s, e) => raised = true;
			DB.DownloadInserted += onQueued;
			try
			{
				DB.InsertDownload(new DownloadInfo());
			}
			finally
			{
				DB.DownloadInserted -= onQueued;
			}
			Assert.False(raised);
			Assert.Equal(before, DB.GetDownloadsNumber(""));
		}
	}
}
