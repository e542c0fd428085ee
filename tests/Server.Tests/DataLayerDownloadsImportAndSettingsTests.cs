using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;
using Xunit;

namespace Server.Tests
{
	/// <summary>
	/// The download rows of access rules and cards, the import and export of users, the HLX
	/// settings and the vehicle settings, through ServerDatabase as the program calls it.
	/// </summary>
	[Collection("Database")]
	public class DataLayerDownloadsImportAndSettingsTests
	{
		private readonly DatabaseFixture fixture;

		public DataLayerDownloadsImportAndSettingsTests(DatabaseFixture fixture)
		{
			this.fixture = fixture;
		}

		private ServerDatabase DB
		{
			get { return fixture.DB; }
		}

		/// <summary>
		/// A two-reader AC-215 panel on a new network of its own, with no download rows.
		/// </summary>
		private BasePanelInfo NewPanel(int port)
		{
			BaseNetworkInfo net = DB.InsertNetwork(new NetworkInfo { tDesc = "Part 2", wType = eNetworkType.SIP, bEnabled = true, wIp1 = 10, wIp4 = 2, iPort = port });
			BasePanelInfo panel = DB.InsertPanel(new PanelInfo { tDesc = "Part 2", IdNetwork = net.ID, IdHardware = 1, wACType = eACType.eApc2Readers, bEnabled = true }, null, null, null);
			DB.DeleteDownloadByPanel(panel.ID);
			return panel;
		}

		[Fact]
		public void TimeZoneAndAccessGroupChangesQueueTheirRowsForThePanels()
		{
			BasePanelInfo panel = NewPanel(7201);
			try
			{
				// A new time zone is queued in its four frames; a change while they wait adds none.
				var tz = new TimezoneInfo { tDesc = "Mornings" };
				tz.arrDays.Add(new TimezoneDayInfo { eDay = 1, tStart = new DateTime(2000, 1, 1, 7, 0, 0), tEnd = new DateTime(2000, 1, 1, 12, 0, 0) });
				tz.ID = DB.InsertTimezone(tz);
				DownloadInfo[] frames = DB.GetDownloadsByCommand(panel.ID, AC215Commands.UpdateTimezone);
				Assert.Equal(new[] { 1, 2, 3, 4 }, frames.Select(d => d.iTemp1));
				Assert.All(frames, d => Assert.Equal(tz.ID, d.IdRecord));
				Assert.All(frames, d => Assert.Equal(panel.IdNetwork, d.IdNetwork));
				DB.UpdateTimezone(tz);
				Assert.Equal(4, DB.GetDownloadsByCommand(panel.ID, AC215Commands.UpdateTimezone).Length);

				// A rule of an access group on the panel's first reader: the group's user, kept in
				// slot 5, is queued again and is sent with the time zone of that reader.
				int group = DB.InsertAccGrp(new AccGrpInfo { tDesc = "Early" });
				int user = DB.InsertEmployee(new EmployeeInfo { tFirstName = "Early", UserAccGrp = DB.GetAccessGrpById(group) });
				DB.InsertSlotUser(new SlotInfo { IdPanel = panel.ID, IdSlot = 5, IdEntity = user });
				ReaderInfo reader = DB.GetReaderBySlot(1, panel.ID);
				DB.InsertAccReaderTZ(new AccReaderTZInfo { IdAccessGroup = group, IdTimeZone = tz.ID, IdReader = reader.ID });
				DownloadInfo job = DB.GetDownloadsByCommand(panel.ID, AC215Commands.CMD_UPDATE_EMPLOYEE).Single();
				Assert.Equal(user, job.IdRecord);
				Assert.Equal(5, job.iTemp1);
				EmployeeInfo sent = DB.GetUserByPanel(user, panel.ID);
				Assert.Equal(5, sent.iEmpSlot);
				Assert.Equal(new[] { (byte)tz.ID, (byte)0 }, sent.IdTZReader);

				// The rule removed after the user was sent: queued again, with no time zone.
				DB.DeleteDownload(job.ID);
				DB.DeleteMassAccReaderTZ(DB.GetReadresTZByAcc(group));
				Assert.Single(DB.GetDownloadsByCommand(panel.ID, AC215Commands.CMD_UPDATE_EMPLOYEE));
				Assert.Equal(new byte[] { 0, 0 }, DB.GetUserByPanel(user, panel.ID).IdTZReader);
				DB.DeleteEmployee(user);
				DB.DeleteAccGrp(group);

				// A deleted time zone is queued again and read as an empty one: the panel clears it.
				DB.DeleteDownloadByPanel(panel.ID);
				DB.DeleteTimezone(tz.ID);
				Assert.Equal(4, DB.GetDownloadsByCommand(panel.ID, AC215Commands.UpdateTimezone).Length);
				TimezoneInfo cleared = DB.GetTimezoneById(tz.ID);
				Assert.Equal(0, cleared.ID);
				Assert.Empty(cleared.arrDays);

				// An update of a time zone that does not exist stores and queues nothing.
				DB.DeleteDownloadByPanel(panel.ID);
				DB.UpdateTimezone(tz);
				Assert.False(DB.CheckTimeZone(tz.ID));
				Assert.Empty(DB.GetDownloadsByCommand(panel.ID, AC215Commands.UpdateTimezone));
			}
			finally
			{
				DB.DeleteNetwork(panel.IdNetwork);
			}
		}

		[Fact]
		public void CardChangesReachThePanelsThatKeepThemAndADuplicateCodeIsRefused()
		{
			BasePanelInfo panel = NewPanel(7202);
			try
			{
				int card = DB.InsertCard(new CardInfo { iCardCode = 720001, iSiteCode = 72 });
				int other = DB.InsertCard(new CardInfo { iCardCode = 720002, iSiteCode = 72 });

				// A second card of a code, added or changed to it, is refused; so is a card that
				// does not exist.
				Assert.Equal(0, DB.InsertCard(new CardInfo { iCardCode = 720001, iSiteCode = 72 }));
				CardInfo renumbered = DB.GetCardById(other);
				renumbered.iCardCode = 720001;
				DB.UpdateCard(renumbered);
				Assert.Equal(720002UL, DB.GetCardById(other).iCardCode);
				DB.UpdateCard(new CardInfo { ID = other + 1000, iCardCode = 720003, iSiteCode = 72 });
				Assert.Null(DB.GetCardById(other + 1000));

				// The card in slot 3 of the panel: a change queues it there; deleting it queues the
				// slot cleared and frees the slot.
				DB.InsertSlotCard(new SlotInfo { IdPanel = panel.ID, IdSlot = 3, IdEntity = card });
				CardInfo kept = DB.GetCardById(card);
				kept.tDesc = "Blue tag";
				DB.UpdateCard(kept);
				DownloadInfo update = DB.GetDownloadsByCommand(panel.ID, AC215Commands.UpdateIdCodes1).Single();
				Assert.Equal(card, update.IdRecord);
				Assert.Equal(3, update.iTemp1);
				DB.DeleteCard(card);
				Assert.Null(DB.GetCardById(card));
				Assert.Equal(3, DB.GetDownloadsByCommand(panel.ID, AC215Commands.DeleteIdCode).Single().iTemp1);
				Assert.Equal(0, DB.GetCardIdBySlot(3, panel.ID));
				DB.DeleteCard(other);

				int pair = DB.InsertUserCardAndCardGroup(new UserCardAndCardGroupInfo { tDesc = "Two-man" });
				DB.UpdateUserCardAndCardGroup(new UserCardAndCardGroupInfo { ID = pair, tDesc = "Vault" });
				Assert.Equal("Vault", DB.GetUserCardAndCardGroups().Single(g => g.ID == pair).tDesc);
				DB.DeleteUserCardAndCardGroup(pair);
				Assert.DoesNotContain(DB.GetUserCardAndCardGroups(), g => g.ID == pair);
			}
			finally
			{
				DB.DeleteNetwork(panel.IdNetwork);
			}
		}

		[Fact]
		public void AnImportKeepsItsReferencesAndOneWithADuplicateCardIsRefused()
		{
			// The imported department and access group are new: they get ids of their own, and the
			// user and card that name them follow.
			var user = new EmployeeInfo { ID = 7301, tFirstName = "Imp", IdDepartment = 97301, UserAccGrp = new AccGrpInfo { ID = 97302 } };
			Assert.True(DB.ImportEmloyees(new List<EmployeeInfo> { user },
				new List<DepartmentInfo> { new DepartmentInfo { ID = 97301, tDesc = "Imported" } },
				new List<AccGrpInfo> { new AccGrpInfo { ID = 97302, tDesc = "Imported group" } },
				new List<CardInfo> { new CardInfo { iCardCode = 730001, iSiteCode = 73, IdEmpNum = 7301, IdAccessGroup = 97302 } }, null));
			EmployeeInfo stored = DB.GetEmployeeInfoByNumber(7301);
			Assert.Equal("Imported", DB.GetDepartmentById(stored.IdDepartment).tDesc);
			Assert.Equal("Imported group", DB.GetAccessGrpById(stored.UserAccGrp.ID).tDesc);
			Assert.Equal(stored.UserAccGrp.ID, DB.GetCardsByUser(7301).Single().IdAccessGroup);
			DataRow exported = DB.GetEmployeesDSForExport().Tables[0].Rows.Cast<DataRow>().Single(r => (int)r["ID"] == 7301);
			Assert.Equal(stored.IdDepartment, exported["IdDepartment"]);

			// The visitors' export lists the users of the visitors' departments only.
			int guests = DB.InsertDepartment(new DepartmentInfo { tDesc = "Guests", bVisitor = true });
			DB.InsertEmployee(new EmployeeInfo { ID = 7302, tFirstName = "Guest", IdDepartment = guests });
			string file = Path.Combine(fixture.Folder, "visitors.csv");
			DB.ExportVisitors(file);
			string[] numbers = File.ReadAllLines(file).Skip(1).Select(l => l.Split(',')[0]).ToArray();
			Assert.Contains("7302", numbers);
			Assert.DoesNotContain("7301", numbers);

			// An import with a card of a code that a card has: nothing of it is stored.
			Assert.False(DB.ImportEmloyees(new List<EmployeeInfo> { new EmployeeInfo { ID = 7303, tFirstName = "Late" } },
				new List<DepartmentInfo> { new DepartmentInfo { tDesc = "Late arrivals" } }, null,
				new List<CardInfo> { new CardInfo { iCardCode = 730001, iSiteCode = 73 } }, null));
			Assert.Null(DB.GetEmployeeInfoByNumber(7303));
			Assert.DoesNotContain(DB.GetDepartment(false), d => d.tDesc == "Late arrivals");
		}

		[Fact]
		public void HlxSettingsAreKeptPerPanelAndSettingsOfNoPanelAreRefused()
		{
			const int hlx = 7401;
			Assert.Equal(hlx, DB.GetHlxGeneralSecurityInfo(hlx).ID);
			DB.UpdateHlxDelaysInfo(new HlxDelaysInfo { ID = hlx, Data = new byte[] { 30, 60 } });
			DB.UpdateHlxEnrollmentInfo(new HlxEnrollmentInfo { ID = hlx, Devices = new byte[] { 1, 2 } });
			DB.UpdateHlxExtendedOptionInfo(new HlxExtendedOptionInfo { ID = hlx, Data = new byte[] { 7 } });
			Assert.Equal(new byte[] { 30, 60 }, DB.GetHlxDelaysInfo(hlx).Data);
			Assert.Equal(new byte[] { 1, 2 }, DB.GetHlxEnrollmentInfo(hlx).Devices);
			Assert.Equal(new byte[] { 7 }, DB.GetHlxExtendedOptionInfo(hlx).Data);

			// Communication (with GPRS and the private phones) is announced; central-station
			// settings stored without events are not.
			var changed = new List<EntitiesChangedEventArgs>();
			EventHandler<EntitiesChangedEventArgs> onChanged = (s, e) => changed.Add(e);
			DB.EntitiesChanged += onChanged;
			try
			{
				AbstractHlxCommunicationInfo comm = DB.GetHlxCommunicationInfo(hlx);
				comm.tPrivatePhones[0] = "0501234567";
				comm.wDialAttempts = 3;
				DB.UpdateHlxCommunicationInfo(comm);
				DB.UpdateHlxCentralStationInfo(new HlxCentralStationInfo { ID = hlx, tDesc = "Station" }, true);
			}
			finally
			{
				DB.EntitiesChanged -= onChanged;
			}
			Assert.Equal("0501234567", DB.GetHlxCommunicationInfo(hlx).tPrivatePhones[0]);
			Assert.Equal("Station", DB.GetHlxCentralStationInfo(hlx).tDesc);
			Assert.Equal(hlx, changed.Single(e => e.Type == EntityType.HlxSettings).Entities.Single().ID);

			// Settings that name no panel are not stored.
			DB.UpdateHlxDelaysInfo(new HlxDelaysInfo { Data = new byte[] { 1 } });
			Assert.Empty(DB.GetHlxDelaysInfo(0).Data);
		}

		[Fact]
		public void VehiclesManufacturersAndPlateReaderOutputsAreKeptAndADuplicatePlateIsRefused()
		{
			DB.InsertMaufactor(new VehicleManufactorInfo { tDesc = "Volvo" });
			DB.InsertMaufactor(new VehicleManufactorInfo { tDesc = "Volvo" });
			Assert.Single(DB.GetManufactorsName(), n => n == "Volvo");
			VehicleManufactorInfo maker = DB.GetManufactorByName("Volvo");
			maker.tDesc = "Volvo Cars";
			DB.UpdateManufactor(maker);
			Assert.Contains("Volvo Cars", DB.GetManufactorsName());
			Assert.DoesNotContain("Volvo", DB.GetManufactorsName());
			DB.DeleteManufactor("Volvo Cars");
			Assert.Null(DB.GetManufactorByName("Volvo Cars"));

			int car = DB.InsertVehicle(new VehicleInfo { tPlateNumber = "ab 7501", IdVehicleType = 75 });
			Assert.Equal(car, DB.GetVehicleByPlateNumber("AB7501").ID);
			Assert.Equal(car, DB.GetVehicleByType(75).Single().ID);
			// A second vehicle of the same plate is refused.
			Assert.Equal(0, DB.InsertVehicle(new VehicleInfo { tPlateNumber = "AB 7501", IdVehicleType = 76 }));
			Assert.False(DB.GetIfVehicleInType(76));
			DB.DeleteVehicle(car);
			Assert.Null(DB.GetVehicleById(car));

			DB.InsertLPROutput(new[] { new LPROutputInfo { PanelId = 7501, LPRCameraId = 7502, OutputNum = 1 }, new LPROutputInfo { PanelId = 7503, LPRCameraId = 7502, OutputNum = 2 } });
			Assert.Equal(new[] { 1, 2 }, DB.GetLPROutputByLPRCameraId(7502).Select(o => o.OutputNum));
			DB.DeleteLPROutputByPanelId(7501);
			Assert.Equal(2, DB.GetLPROutputByLPRCameraId(7502).Single().OutputNum);
			DB.DeleteLPROutputbyCameraId(7502);
			Assert.Empty(DB.GetLPROutputByLPRCameraId(7502));
		}
	}
}
