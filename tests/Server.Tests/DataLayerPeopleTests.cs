/*
 * Tests the ServerDatabase calls for users, reader formats, reader access per workstation, HLX
 * links and settings, and HikVision recorders. Each test inserts rows, reads them back through
 * other lookups, then deletes the parent to check what goes with it. Every class in the "Database"
 * collection gets the same fixture, so the database is shared and rows one test leaves behind stay
 * visible to the others. A refused insert is detected by its return value of 0 instead of an id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Shared.ACEntities;
using Xunit;

namespace Server.Tests
{
	/// <summary>
	/// Users, reader formats and reader access, HLX links and settings, and HikVision
	/// video settings, through ServerDatabase as the program calls it.
	/// </summary>
	[Collection("Database")]
	public class DataLayerPeopleTests
	{
		private readonly DatabaseFixture fixture;

		public DataLayerPeopleTests(DatabaseFixture fixture)
		{
			this.fixture = fixture;
		}

		/// <summary>
		/// Reads through to the shared fixture on each use.
		/// </summary>
		private ServerDatabase DB
		{
			get { return fixture.DB; }
		}

		[Fact]
		public void UsersKeepTheirNumbersAndFieldsAndADuplicateOrMissingUserIsRefused()
		{
			// Asks for a company number no user holds yet, so the test can watch it become taken
			// and then free again.
			int company = DB.GetFreeEmpCompany();
			Assert.True(DB.IsFreeEmpCompany(company));
			// Gives an explicit number; the returned 5101 shows the given ID is kept rather than
			// replaced by a generated one.
			int user = DB.InsertEmployee(new EmployeeInfo { ID = 5101, tFirstName = "Ada", tLastName = "Byron", iEmpCompany = company, tCodePIN = "5101" });
			Assert.Equal(5101, user);
			Assert.False(DB.IsFreeEmpCompany(company));
			// With the number now taken, the next free one must be a different value.
			Assert.NotEqual(company, DB.GetFreeEmpCompany());
			// The PIN "5101" lies inside 5100 to 5102, so the range counts as used.
			Assert.True(DB.PinCodeRangeExist(5100, 5102));

			// A second user of the same number is refused and the first is kept.
			Assert.Equal(0, DB.InsertEmployee(new EmployeeInfo { ID = 5101, tFirstName = "Other" }));
			// The refused second insert must not have overwritten the first user's name.
			Assert.Equal("Ada", DB.GetEmployeeInfoByNumber(5101).tFirstName);

			DB.InsertEmployeeUserFields(new[] { new EmployeeUserFieldInfo { IdEmployee = user, IdField = 1, tValue = "Blue" } });
			Assert.Equal("Blue", DB.GetEmployeeUserFieldByUserId(user).Single().tValue);

			// A user that does not exist is not created by an update; a panel keeps no slot of it.
			DB.UpdateEmployee(new EmployeeInfo { ID = 5199, tFirstName = "Ghost" });
			Assert.Null(DB.GetEmployeeInfoByNumber(5199));
			// A lookup for a missing user still returns an object, with slot 0.
			Assert.Equal(0, DB.GetUserByPanel(5199, 1).iEmpSlot);

			// The three checks after this show that deleting the user also removes its user fields
			// and frees its company number.
			DB.DeleteEmployee(user);
			Assert.Null(DB.GetEmployeeInfoByNumber(user));
			Assert.Empty(DB.GetEmployeeUserFieldByUserId(user));
			Assert.True(DB.IsFreeEmpCompany(company));
		}

		[Fact]
		public void AReaderFormatKeepsItsRulesAndTheirDataUntilItIsDeleted()
		{
			// The rule, its rule data and the final delete all hang off this format's returned id.
			int format = DB.InsertReaderFormat(new ReaderFormatInfo { tDesc = "Custom 40 bits", wNumberOfBytes = 5 });
			int rule = DB.InsertReaderFormatRule(new ReaderFormatRuleInfo { IdReaderFormat = format, tDesc = "Parity" });
			DB.InsertReaderRuleData(new[] { new ReaderRuleDataInfo { IdFormatRule = rule, eRuleType = 1, wByte = new byte[] { 1, 2 } } });
			Assert.Equal(rule, DB.GetReaderFormatRuleByReaderFormatId(format).Single().ID);
			// The byte array is stored and read back whole and in order.
			Assert.Equal(new byte[] { 1, 2 }, DB.GetReaderRuleByFormatRuleId(rule).Single().wByte);

			// A rule of a format that does not exist is refused.
			Assert.Equal(0, DB.InsertReaderFormatRule(new ReaderFormatRuleInfo { IdReaderFormat = format + 1000 }));

			// Deleting the format also removes the format's rules and the data of those rules.
			DB.DeleteReaderFormat(format);
			Assert.Null(DB.GetReaderFormatByID(format));
			Assert.Null(DB.GetReaderFormatRuleByID(rule));
			Assert.Empty(DB.GetReaderRuleByFormatRuleId(rule));
		}

		[Fact]
		public void ReaderAccessIsKeptPerReaderAndWorkstation()
		{
			int entry = DB.InsertReaderAccess(new ReaderAccessInfo { IdReader = 61, tPCName = "DESK-1" });
			DB.InsertReaderAccess(new ReaderAccessInfo { IdReader = 61, tPCName = "DESK-2" });
			// The lookup uses "desk-1" in lower case and still finds the entry stored as "DESK-1",
			// so workstation names match regardless of case.
			Assert.Equal(entry, DB.GetReaderAccessByReaderAndPcName(61, "desk-1").ID);
			Assert.Single(DB.GetReaderAccessByPcName("DESK-2"));
			// Deleting by reader removes the entries of both workstations.
			DB.DeleteReaderAccessByReader(61);
			Assert.Empty(DB.GetReaderAccessByReader(61));
		}

		[Fact]
		public void HlxLinksAndSettingsAreKeptPerPanel()
		{
			HLXACLinkInfo link = DB.InsertHLXACLinkInfo(new HLXACLinkInfo { IdHlxPanel = 71, IdPanel = 72 });
			// The popup row is tied to the link by its id and to one workstation by name; deleting
			// the link below removes it as well.
			DB.InsertHLXACLinkVideoPopupInfo(new HLXACLinkVideoPopupInfo { IdLink = link.ID, tPCName = "DESK-1" });
			Assert.Equal(link.ID, DB.GetHLXACLinkInfoByHlxPanel(71).Single().ID);
			Assert.NotNull(DB.GetHLXACLinkVideoPopupInfoLinkIdPC(link.ID, "DESK-1"));
			DB.DeleteHLXACLinkInfo(link.ID);
			Assert.Null(DB.GetHLXACLinkInfoByID(link.ID));
			Assert.Empty(DB.GetHLXACLinkVideoPopupInfoLinkId(link.ID));

			// A panel without stored automation settings gets empty ones of its own id.
			Assert.Equal(73, DB.GetHlxAutomationSettingsInfo(73).ID);
			HlxAutomationSettingsInfo automation = new HlxAutomationSettingsInfo { ID = 73, bPanelKeypadPGM = true };
			DB.UpdateHlxAutomationSettingsInfo(automation);
			Assert.True(DB.GetHlxAutomationSettingsInfo(73).bPanelKeypadPGM);

			// Both entries belong to panel 73 and both are kept, so the update does not merge
			// entries of one panel.
			DB.UpdateHlxAutoArmingInfos(new[] { new HlxAutoArmingInfo { IdPanel = 73 }, new HlxAutoArmingInfo { IdPanel = 73 } });
			Assert.Equal(2, DB.GetHlxAutoArmingInfos(73).Length);

			HLXReaderRemoteActivationInfo activation = DB.InsertHLXReaderRemoteActivationInfo(new HLXReaderRemoteActivationInfo { HLXId = 73, ReaderId = 74 });
			Assert.Equal(activation.ID, DB.GetHLXReaderRemoteActivationInfoLinkByReader(74).Single().ID);
		}

		[Fact]
		public void HikVisionCamerasFollowTheirRecorderAndAreDisabledWithoutALicence()
		{
			HikVisionServerInfo server = DB.InsertHikVisionServer(new HikVisionServerInfo { tIPAddress = "127.0.0.1", iPort = 8000 });
			Assert.True(server.ID > 0);
			// The same address and port as the stored recorder is not unique; changing only the
			// port makes it unique.
			Assert.False(DB.IsHikvisionAddressUnique(new HikVisionServerInfo { tIPAddress = "127.0.0.1", iPort = 8000 }));
			Assert.True(DB.IsHikvisionAddressUnique(new HikVisionServerInfo { tIPAddress = "127.0.0.1", iPort = 8001 }));

			// Inserted as enabled; the stored camera comes back disabled with status 1, and no
			// more cameras may be added.
			int camera = DB.InsertHikVisionCamera(new HikVisionCameraInfo { IdHikVisionServer = server.ID, tDesc = "Gate", bEnabled = true });
			HikVisionCameraInfo stored = DB.GetHikVisionCameraById(camera);
			Assert.False(stored.bEnabled);
			Assert.Equal(1, stored.wStatus);
			Assert.Equal(0, DB.CanAddHikVisionCameras());

			// Deleting the recorder also deletes the cameras that point to it.
			DB.DeleteHikVisionServer(server.ID);
			Assert.Null(DB.GetHikVisionServerById(server.ID));
			Assert.Empty(DB.GetHikVisionCameraByIdHikVisionServer(server.ID));
		}
	}
}
