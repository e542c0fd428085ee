/*
 * Exercises the client API from outside, the way a client reaches it. HostingFixture writes a free
 * Remoting port into the settings and then starts the hosting once for the whole test class. Each
 * test then calls the services as a client would: WCF contracts through ChannelFactory on the
 * fixed facade address, the plate-reader service through a duplex net.tcp channel, and Remoting
 * through a TCP channel of its own. Tests that need live panels answer through simulators and run
 * the engine inside WithEngine, which afterwards returns the database to the fixture's state.
 * Writes are checked both through the facade and directly in the database.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Server.ServiceReference1;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;
using Brarenix.Musketeer.Shared.Net_Remoting;
using ConfigCache;
using Hosting;
using Stubs;
using Stubs.Ac215;
using Wcf_Service;
using Xunit;

namespace Server.Tests
{
	/// <summary>
	/// The client API hosted as ServerRoot hosts it (HostingManager): the WCF services on the
	/// endpoints of the server's config file, and the Remoting channel on a free port that the
	/// test names in the settings.
	/// </summary>
	public sealed class HostingFixture : IDisposable
	{
		/// <summary>
		/// Shared limit for the client send timeouts and for the blocking takes on callbacks: five
		/// seconds.
		/// </summary>
		public static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);

		/// <summary>
		/// The test clients dial these fixed loopback endpoints, so a test cannot connect if the
		/// hosted services listen anywhere else.
		/// </summary>
		public const string FacadeAddress = "http://127.0.0.1:48731/WCFCommService/";
		public const string LprAddress = "net.tcp://127.0.0.1:48732/LprService";

		public int RemotingPort { get; }

		public HostingFixture()
		{
			// The host's HTTP listener closes a connection idle for 15 s. A client that reuses one
			// at that moment has its call reset, so the clients let theirs go after 10 s.
			ServicePointManager.MaxServicePointIdleTime = 10000;
			// Written before StartHosting so that the hosting opens its Remoting channel on this
			// port; RemotingPort keeps it for the clients that dial it later.
			RemotingPort = FreePort();
			SettingsStore.SetValue("RemotingPort", RemotingPort.ToString());
			HostingManager.GetInstance().StartHosting();
		}

		public static int FreePort()
		{
			// Binding to port 0 lets the operating system pick a free port. The listener is
			// stopped at once, releasing the port before the hosting binds it.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		/// <summary>
		/// A WCF client of one facade contract.
		/// </summary>
		public static T Facade<T>()
		{
			// The 64 MiB cap lets large entity lists come back whole. SendTimeout bounds each
			// call, so a service that does not answer fails the test after five seconds.
			var binding = new BasicHttpBinding { MaxReceivedMessageSize = 67108864, SendTimeout = Wait };
			return new ChannelFactory<T>(binding, FacadeAddress).CreateChannel();
		}

		public void Dispose()
		{
			// Runs once, after the last test of the class, because the fixture is shared through
			// IClassFixture.
			HostingManager.GetInstance().StopHosting();
		}
	}

	[Collection("Database")]
	public class ClientApiTests : NetworkTestsBase, IClassFixture<HostingFixture>
	{
		private readonly HostingFixture hosting;

		public ClientApiTests(DatabaseFixture db, HostingFixture hosting) : base(db)
		{
			this.hosting = hosting;
		}

		/// <summary>
		/// Runs the engine (MainEngine.StartEngine) with what the client stored before, then stops
		/// it; StopEngine blocks the database and clears its handlers, so the database is started
		/// again as the fixture started it.
		/// </summary>
		private void WithEngine(Action run)
		{
			MainEngine.Instance.StartEngine();
			try
			{
				run();
			}
			finally
			{
				// The finally block runs even when an assertion inside run fails, so a failed test
				// still leaves the engine stopped, the database started again and no networks
				// behind.
				MainEngine.Instance.StopEngine();
				db.Start();
				RemoveNetworks();
			}
		}

		[Fact]
		public void AWcfClientListsAddsAndChangesEntitiesAndAWrongPasswordIsRefused()
		{
			INetworks networks = HostingFixture.Facade<INetworks>();
			// No engine runs in this test, so the address only has to be stored, not reached.
			BaseNetworkInfo net = networks.InsertNetwork(new NetworkInfo { tDesc = "Wcf net", wType = eNetworkType.SIP, bEnabled = true, wIp1 = 10, wIp4 = 9, iPort = 1009 });
			// Checks that the answer deserialises as the concrete NetworkInfo, not only as the
			// base type the contract returns.
			Assert.IsType<NetworkInfo>(net);
			net.tDesc = "Wcf lobby";
			networks.UpdateNetwork(net);
			Assert.Contains(networks.GetNetworks(), n => n.ID == net.ID && n.tDesc == "Wcf lobby");
			Assert.Equal("Wcf lobby", db.DB.GetNetworkById(net.ID).tDesc);

			IPanels panels = HostingFixture.Facade<IPanels>();
			BasePanelInfo panel = panels.InsertPanel(new PanelInfo { tDesc = "Wcf panel", IdNetwork = net.ID, IdHardware = 1, wACType = eACType.eApc2Readers, bEnabled = true }, null, null, new PanelFilterInfo[0]);
			panel.tDesc = "Wcf gate";
			panels.UpdatePanel(panel, true, false);
			Assert.Equal("Wcf gate", db.DB.GetPanelsById(panel.ID).tDesc);
			Assert.Equal(new[] { panel.ID }, panels.GetPanelsByNet(net.ID).Select(p => p.ID));

			ICards cards = HostingFixture.Facade<ICards>();
			int card = cards.InsertCard(new CardInfo { iCardCode = 990001, iSiteCode = 99 });
			CardInfo stored = cards.GetCardById(card);
			stored.iSiteCode = 98;
			cards.UpdateCard(stored);
			Assert.Equal(98, db.DB.GetCardById(card).iSiteCode);

			IOperator operators = HostingFixture.Facade<IOperator>();
			int id = operators.InsertOperator(new OperatorInfo { tDesc = "Wcf guard", tPassword = "right" });
			// The same id is checked both ways: the operator comes back for the right password,
			// and null for a wrong one.
			Assert.Equal(id, operators.CheckPassword("right", id).ID);
			Assert.Null(operators.CheckPassword("wrong", id));
		}

		[Fact]
		public void AWriteTheDatabaseRefusesReachesTheWcfClientAsAFault()
		{
			ISite sites = HostingFixture.Facade<ISite>();
			int site = sites.InsertSite(new SiteInfo { tDesc = "Wcf site" });
			IEmployeeUserField fields = HostingFixture.Facade<IEmployeeUserField>();
			var field = new EmployeeUserFieldInfo { IdEmployee = 7201, IdField = 1, tValue = "blue" };
			fields.UpdateEmployeeUserField(field);
			// The database refuses to delete a site or to store a user's field.
			db.QueryFile("CREATE TRIGGER NoSiteDelete BEFORE DELETE ON Sites BEGIN SELECT RAISE(ABORT, 'refused'); END");
			db.QueryFile("CREATE TRIGGER NoUserField BEFORE INSERT ON EmployeeUserFields BEGIN SELECT RAISE(ABORT, 'refused'); END");
			try
			{
				// ThrowsAny also accepts types derived from FaultException. The site must still be
				// stored after the refused delete.
				Assert.ThrowsAny<FaultException>(() => sites.DeleteSite(site));
				Assert.NotNull(db.DB.GetSiteById(site));
				field.tValue = "green";
				Assert.ThrowsAny<FaultException>(() => fields.UpdateEmployeeUserField(field));
			}
			finally
			{
				// The triggers are dropped before the cleanup delete, or NoSiteDelete would refuse
				// that delete too.
				db.QueryFile("DROP TRIGGER NoSiteDelete");
				db.QueryFile("DROP TRIGGER NoUserField");
				db.DB.DeleteSite(site);
			}
		}

		[Fact]
		public void AClientAddsAnHlxPanelSendsItBackWithAChangedSettingAndRestoresItsDefaults()
		{
			// Clears networks left by earlier tests, so the engine started below loads only what
			// this test stores.
			RemoveNetworks();
			using (var sim = new HlxPanelSimulator())
			{
				IHlxPanel hlxPanels = HostingFixture.Facade<IHlxPanel>();
				int id = hlxPanels.InsertHlxPanelInfo(new HLX40PanelInfo
				{
					tDesc = "Wcf alarm", AuthCode = new byte[] { 0x12, 0x34 }, wType = eHlxNetworkType.IP,
					wIp = new byte[] { 127, 0, 0, 1 }, iPort = sim.Port, bEnabled = true
				});
				WithEngine(() =>
				{
					// Read back once the engine has the panel's version (else the panel is locked).
					Assert.True(Wait(() => hlxPanels.GetHlxPanelInfos().Single(p => p.ID == id).IsVersionValid), "HLX panel not started");
					var panel = (HLX40PanelInfo)hlxPanels.GetHlxPanelInfos().Single(p => p.ID == id);
					Assert.Equal("Wcf alarm", panel.tDesc);

					// Its settings: the delays, and the enrolment, whose devices section is changed.
					Assert.Equal(id, HostingFixture.Facade<IHlxDelays>().GetHlxDelaysInfo(id).ID);
					IHlxEnrollment enrollments = HostingFixture.Facade<IHlxEnrollment>();
					HlxEnrollmentInfo enrollment = enrollments.GetHlxEnrollmentInfo(id);
					enrollment.Devices = Enumerable.Range(1, 16).Select(i => (byte)i).ToArray();
					enrollments.UpdateHlxEnrollmentInfo(enrollment);
					Assert.Equal(enrollment.Devices, enrollments.GetHlxEnrollmentInfo(id).Devices);

					// The panel as received (no controller model), with the changed enrolment.
					panel.enrollmentInfo = enrollments.GetHlxEnrollmentInfo(id);
					IHlxEvent requests = HostingFixture.Facade<IHlxEvent>();
					requests.SendUpdate(panel, new[] { eHlxActions.EnrollingDownload });
					Assert.True(Wait(() => sim.Enrollment[2].SequenceEqual(enrollment.Devices)), "enrolment not sent");

					// Level1 is expected to arrive at the simulator as level 1, and exactly one
					// restore must be seen.
					requests.RestoreDefaultSettings(id, eHlxDefault.Level1);
					Assert.True(Wait(() => sim.RestoreCount == 1), "defaults not restored");
					Assert.Equal(1, sim.LastDefaultLevel);
				});
			}
		}

		[Fact]
		public void AClientSetsAndAsksThePanelsTimeAUsersStatusAMassOperationAndDefinesALinkThePanelHolds()
		{
			RemoveNetworks();
			using (var sim = new Ac215PanelSimulator())
			{
				SimPanel simPanel = sim.Network.Add(1);
				sim.Start();
				BaseNetworkInfo net = HostingFixture.Facade<INetworks>().InsertNetwork(new NetworkInfo { tDesc = "Wcf AC-215", wType = eNetworkType.SIP, wIp1 = 127, wIp4 = 1, iPort = sim.Port, bEnabled = true });
				IPanels panels = HostingFixture.Facade<IPanels>();
				BasePanelInfo panel = panels.InsertPanel(new PanelInfo { tDesc = "Wcf relays", IdNetwork = net.ID, IdHardware = 1, bEnabled = true, bVersionOK = true, tFirmware = "AC215 5.10", wACType = eACType.eApc2Relays },
					new bool[8], new bool[8], new PanelFilterInfo[0]);
				// Its inputs 1 and 2, new as a client makes them (no function given).
				IInput inputs = HostingFixture.Facade<IInput>();
				inputs.InsertInput(new InOutInfo { IdPanel = panel.ID, IdInOut = 1, tDesc = "Wcf input 1" });
				inputs.InsertInput(new InOutInfo { IdPanel = panel.ID, IdInOut = 2, tDesc = "Wcf input 2" });
				int user = HostingFixture.Facade<IEmployees>().InsertEmployee(new EmployeeInfo { tFirstName = "Wcf user" });
				HostingFixture.Facade<ISlot>().InsertSlotUser(new SlotInfo { IdPanel = panel.ID, IdSlot = 5, IdEntity = user });

				WithEngine(() =>
				{
					// Waits until the engine has the network and the panel's pending count is 0,
					// before any client command is sent.
					IAcNetwork network = Started(net.ID, () => Pending(panel.ID) == 0);
					BasePanelInfo[] them = { panel };
					panels.UpdatePanelsTimeDate(them, TimeSpan.FromHours(1));
					// Allows 3 seconds either way around one hour, because the simulator's clock
					// keeps moving between the set and the check.
					Assert.True(Wait(() => Math.Abs((simPanel.ClockOffset - TimeSpan.FromHours(1)).TotalSeconds) < 3), "time not set");
					panels.RequestPanelsTimeDate(them);
					Assert.True(Wait(() => sim.Network.Received(Ac215Panels.RequestTime).Length > 0), "time not asked for");
					panels.RequestUsersStatus(them, user);
					// Matches a request whose first two data bytes are 0 and 5, the same check as
					// for the user's slot 5 stored above.
					Assert.True(Wait(() => sim.Network.Received(Ac215Panels.UsersStatus).Any(r => r.Data[0] == 0 && r.Data[1] == 5)), "user status not asked for");
					panels.MassManualOperaionPanels(new[] { new ManualOperaionInfo { ManualType = eManual.Inputs, arrId = new[] { 1, 2 }, iType = 1, IdPanel = panel.ID } });
					Assert.True(Wait(() => sim.Network.Received((byte)AC215Commands.InputManual).Length > 0), "no input operation at the panel");

					// A global link of input 1: the engine's panel holds it as it is defined,
					// changed and deleted.
					ILinksPanel links = HostingFixture.Facade<ILinksPanel>();
					var link = new LinksPanelInfo { IdPanel = panel.ID, bEnabled = true, bGlobalOutput = true, eSourceType = eLinkSorce.eLinkSource_InOut, wSource = 1,
						eEvent = eEventType.eEvent_InputClosed, IdTimeZone = 2, eDestinationType = eLinkDestination.eLinkDest_Panel, wDestination = 5, eOperation = eOperationLink.eOperation_CopySatus };
					link.ID = links.InsertLinksPanel(link);
					// The dictionary is taken once from the engine's panel and read again in each
					// wait, so the waits see the engine change it without a new lookup.
					Dictionary<int, LinksPanelInfo> held = network[1].GlobalLinks;
					Assert.True(Wait(() => held.ContainsKey(link.ID)), "link not held");
					link.wDestination = 6;
					links.UpdateLinksPanel(link);
					Assert.True(Wait(() => held[link.ID].wDestination == 6), "change not held");
					Assert.Equal(6, links.GetLinksPanelById(link.ID).wDestination);
					links.DeleteLinksPanel(link.ID);
					Assert.True(Wait(() => !held.ContainsKey(link.ID)), "deleted link still held");
				});
			}
		}

		[Fact]
		public void AClientTestsAnAc825PanelSearchesItsExtensionsAndSetsAndReadsItsLogLevel()
		{
			RemoveNetworks();
			using (var sim = new Ac825PanelSimulator(FreePortPair()))
			{
				sim.Start();
				BaseNetworkInfo net = HostingFixture.Facade<INetworks>().InsertNetwork(new Ac825NetworkInfo { tDesc = "Wcf AC-825", wType = eNetworkType.SIP, wIp1 = 127, wIp4 = 1, iPort = sim.Port, bEnabled = true });
				IPanels panels = HostingFixture.Facade<IPanels>();
				BasePanelInfo panel = panels.InsertPanel(new Ac825PanelInfo { tDesc = "Wcf AC-825", IdNetwork = net.ID, IdHardware = Ac825PanelInfo.IdHardware825, bEnabled = true, bVersionOK = true,
					bDoublePanel = true, tFirmware = "ac825v20_945", tBootloader = "BL825v01", wACType = eACType.AC_8250_25 }, new bool[8], new bool[8], new PanelFilterInfo[0]);

				WithEngine(() =>
				{
					Started(net.ID, () => Pending(panel.ID) == 0);
					// Drains everything the simulator received during start-up, so the WaitFor
					// calls below can only match commands sent after TestPanel and
					// SearchExtensionManual.
					while (sim.Received.TryTake(out _))
					{
					}
					panels.TestPanel(panel);
					// TestPanel is checked by the firmware request it makes reach the simulator
					// within eight seconds.
					Assert.NotNull(sim.WaitFor((byte)AC215Commands.eRequestFirmwareCommand, TimeSpan.FromSeconds(8)));
					panels.SearchExtensionManual(panel);
					Assert.NotNull(sim.WaitFor((byte)AC215Commands.SEARCH_NEW_EXTENSIONS, TimeSpan.FromSeconds(8)));

					IPanelLogSeverity log = HostingFixture.Facade<IPanelLogSeverity>();
					// A true answer only says the request was accepted; the level is then checked
					// at the simulator and read back through the facade.
					Assert.True(log.SetLogSeverity(net.ID, eEmbeddedLogSeverity.Info));
					Assert.True(Wait(() => sim.LogSeverity == (byte)eEmbeddedLogSeverity.Info), "level not set");
					Assert.Equal(eEmbeddedLogSeverity.Info, log.GetLogSeverity(net.ID));
				});
			}
		}

		[Fact]
		public void AFaultedHostIsRestartedByTheHealthCheckAndServesAgain()
		{
			// Reflection reaches the hosting's non-public list of items and the item's non-public
			// Host, so the test can act on the live ServiceHost.
			var item = (HostedServiceItem)HostedItem(typeof(WCFCommService));
			PropertyInfo hostProperty = typeof(HostedServiceItem).GetProperty("Host", BindingFlags.Instance | BindingFlags.NonPublic);
			var host = (ServiceHost)hostProperty.GetValue(item);
			Assert.Equal(CommunicationState.Opened, host.State);

			// Faults the host as a broken channel stack would. Mono's ServiceHost then complains
			// of its own OnFaulted, so the host is left faulted without its Faulted event: only
			// the health check can see it.
			try
			{
				// Fault is a non-public member of CommunicationObject. The exception from the
				// invocation is swallowed because the host state is already Faulted, which the
				// next assertion checks.
				typeof(CommunicationObject).GetMethod("Fault", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(host, null);
			}
			catch (TargetInvocationException)
			{
			}
			Assert.Equal(CommunicationState.Faulted, host.State);

			// One round of the health check that Wcf_Hosting's timer runs every 10 seconds.
			typeof(Wcf_Hosting).GetMethod("MonitorServiceCallback", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Wcf_Hosting.Instance, new object[] { null });

			// The health check put a new ServiceHost in place of the faulted one. A real call
			// through the facade then proves that the new host serves.
			var restarted = (ServiceHost)hostProperty.GetValue(item);
			Assert.NotSame(host, restarted);
			Assert.Equal(CommunicationState.Opened, restarted.State);
			Assert.NotNull(HostingFixture.Facade<INetworks>().GetNetworks());
		}

		private static object HostedItem(Type service)
		{
			var items = (System.Collections.IEnumerable)typeof(Wcf_Hosting).GetProperty("HostedServices", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Wcf_Hosting.Instance);
			// Single requires exactly one hosted item for the service type; otherwise the lookup
			// throws.
			return items.Cast<object>().Single(i => (Type)i.GetType().GetProperty("ServiceType").GetValue(i) == service);
		}

		private sealed class LprCallback : ILprDataCallback
		{
			public readonly BlockingCollection<string[]> Plates = new BlockingCollection<string[]>();

			/// <summary>
			/// Each plate relayed to this client is queued, so the test can wait for it with a
			/// timeout.
			/// </summary>
			public void OnCallBack(string[] args)
			{
				Plates.Add(args);
			}

			/// <summary>
			/// Images and plate formats are not checked here; the callback only has to implement
			/// them.
			/// </summary>
			public void OnImageCallBack(byte[] args)
			{
			}

			public void OnPlateFormatCallBack(string formatCode)
			{
			}
		}

		private static ILprData LprClient(LprCallback callback)
		{
			var binding = new NetTcpBinding(SecurityMode.None) { SendTimeout = HostingFixture.Wait };
			// A duplex channel: the service calls back into the InstanceContext's callback object
			// over the same connection.
			return new DuplexChannelFactory<ILprData>(new InstanceContext(callback), binding, HostingFixture.LprAddress).CreateChannel();
		}

		[Fact]
		public void APlateReaderRegistersKeepsAliveAndItsPlatesReachTheProgramAndTheOtherClients()
		{
			var program = new BlockingCollection<LprDataEventArgs>();
			EventHandler<LprDataEventArgs> onData = (s, e) => program.Add(e);
			LprService.DataReceived += onData;
			var viewer = new LprCallback();
			ILprData viewerClient = LprClient(viewer);
			ILprData reader = LprClient(new LprCallback());
			try
			{
				// The viewer registers before the plate is sent, so it is already among the
				// clients that the plate is relayed to.
				viewerClient.RegisterClient("viewer");
				reader.RegisterClient("gate camera");
				reader.KeepSessionAlive();
				reader.SendLPRData(new[] { "ABC123", "gate camera" });

				// The plate reaches the program through the static DataReceived event, carrying
				// the name the reader registered with.
				Assert.True(program.TryTake(out LprDataEventArgs received, HostingFixture.Wait));
				Assert.Equal("gate camera", received.ClientName);
				Assert.Equal(new[] { "ABC123", "gate camera" }, received.Args);
				Assert.True(viewer.Plates.TryTake(out string[] relayed, HostingFixture.Wait));
				Assert.Equal("ABC123", relayed[0]);
			}
			finally
			{
				// The static handler is removed, or it would keep adding to this collection during
				// later tests. Abort drops both channels without waiting on the service.
				LprService.DataReceived -= onData;
				((ICommunicationObject)reader).Abort();
				((ICommunicationObject)viewerClient).Abort();
			}
		}

		private sealed class RemotingClient : MarshalByRefObject, ICommClient
		{
			public readonly BlockingCollection<RemotingMessage> Messages = new BlockingCollection<RemotingMessage>();

			public void OnEvent(RemotingMessage message)
			{
				Messages.Add(message);
			}

			public override object InitializeLifetimeService()
			{
				// Returning null gives the object an endless lease, so the server can call it back
				// however long the test runs.
				return null;
			}
		}

		/// <summary>
		/// Static because a channel name can be registered only once per process; the first
		/// Remoting test creates it and later ones reuse it.
		/// </summary>
		private static TcpChannel clientChannel;

		/// <summary>
		/// The client's own channel, where the server calls it back.
		/// </summary>
		private static void EnsureClientChannel()
		{
			if (clientChannel != null)
				return;
			var props = new System.Collections.Hashtable { ["name"] = "test-client", ["port"] = 0, ["bindTo"] = "127.0.0.1", ["machineName"] = "127.0.0.1" };
			// Full type filtering lets calls arriving on this channel deserialise the message
			// objects and object references the server sends.
			var serverSinks = new BinaryServerFormatterSinkProvider { TypeFilterLevel = System.Runtime.Serialization.Formatters.TypeFilterLevel.Full };
			clientChannel = new TcpChannel(props, new BinaryClientFormatterSinkProvider(), serverSinks);
			ChannelServices.RegisterChannel(clientChannel, false);
		}

		[Fact]
		public void ARemotingClientReceivesTheEventsFiredToIt()
		{
			EnsureClientChannel();
			// A proxy to the server's well-known CommServer object on the port the fixture stored
			// in the settings.
			var server = (CommServer)Activator.GetObject(typeof(CommServer), "tcp://127.0.0.1:" + hosting.RemotingPort + "/" + CommServer.ObjectUri);
			var client = new RemotingClient();
			server.Register(client);
			try
			{
				RemotingServer.Instance.FireAccessEvent(AC215Commands.EventsUpdate, new EventPanelInfo { ID = 7, iEventType = 20, tDesc = "Front door" });
				RemotingServer.Instance.FirePanelStatusEvent(AC215Commands.DeviceStatusChanged, new PanelInfo { ID = 3, tDesc = "Main", wStatus = (byte)ePanelStatus.Disconnected });

				// The events are expected in firing order: the access event first, then the panel
				// status.
				Assert.True(client.Messages.TryTake(out RemotingMessage access, HostingFixture.Wait));
				Assert.Equal(EventType.AccessEvent, access.EventType);
				var accessArgs = (DeviceEventArgs)access.Args;
				Assert.Equal(AC215Commands.EventsUpdate, accessArgs.Command);
				Assert.Equal("Front door", accessArgs.EntityArr.Single().tDesc);

				Assert.True(client.Messages.TryTake(out RemotingMessage status, HostingFixture.Wait));
				Assert.Equal(EventType.PanelStatus, status.EventType);
				Assert.Equal(3, ((DeviceEventArgs)status.Args).EntityArr.Single().ID);
			}
			finally
			{
				server.Unregister(client);
			}
		}

		[Fact]
		public void AnAccessEventSetUpForEmailSendsAMessageToTheMailServer()
		{
			using (var sink = new SmtpSink())
			{
				// These settings point notifications at the local SmtpSink and enable only the
				// access-event notification, for this test.
				SettingsStore.SetValue("SmtpServer", "127.0.0.1");
				SettingsStore.SetValue("SmtpPort", sink.Port.ToString());
				SettingsStore.SetValue("NotificationEmails", "guard@localhost");
				SettingsStore.SetValue("Notifications", "AccessEventNotification");
				SettingsStore.SetValue("NotificationsEnabled", "true");
				try
				{
					RemotingServer.Instance.FireAccessEvent(AC215Commands.EventsUpdate, new EventPanelInfo { ID = 8, iEventType = 20, tDesc = "Back door", dtEventReal = DateTime.Now });

					SmtpSink.Message mail = sink.Take(HostingFixture.Wait);
					Assert.NotNull(mail);
					Assert.Equal(new[] { "guard@localhost" }, mail.To);
					// The body carries the key strAccessGranted as it stands, followed by the
					// event's description.
					Assert.Contains("strAccessGranted - Back door", mail.Data);
				}
				finally
				{
					// Only NotificationsEnabled is reset; the server, port and address settings
					// stay in the store.
					SettingsStore.SetValue("NotificationsEnabled", "false");
				}
			}
		}
	}
}
