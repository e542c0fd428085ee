/*
 * Tests the ServerDatabase calls for time attendance, user fields with value lists, HLX events and
 * door activations, time zones and user statuses. The attendance test builds the whole chain the
 * computation reads: a schedule, a payment rate, a time group with its users and its entry and
 * exit readers, the stored events, and then a report. It traces the minutes worked through
 * ComputeTAEvents and a correction made by hand. The other tests check that duplicate rows
 * collapse into one and that deleting a parent removes its children.
 */
using System;
using System.Linq;
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Shared.ACEntities;
using Xunit;

namespace Server.Tests
{
	/// <summary>
	/// Time attendance, user fields and statuses, time zones and HLX links, through ServerDatabase
	/// as the program calls it.
	/// </summary>
	[Collection("Database")]
	public class DataLayerTATests
	{
		private readonly DatabaseFixture fixture;

		public DataLayerTATests(DatabaseFixture fixture)
		{
			this.fixture = fixture;
		}

		private ServerDatabase DB
		{
			get { return fixture.DB; }
		}

		[Fact]
		public void AttendanceIsComputedFromTheStoredAccessEvents()
		{
			// Without an ID the insert returns a generated user number, used below as the events'
			// IdEmpNum.
			int ann = DB.InsertEmployee(new EmployeeInfo { tDesc = "TA Ann" });
			int bob = DB.InsertEmployee(new EmployeeInfo { tDesc = "TA Bob" });
			// There are seven day flags, one per day of the week; the first and last are off.
			int schedule = DB.InsertSchedule(new TAScheduleInfo
			{
				tDesc = "Office hours",
				dtStart = new DateTime(2000, 1, 1, 9, 0, 0),
				dtEnd = new DateTime(2000, 1, 1, 17, 0, 0),
				bDays = new[] { false, true, true, true, true, true, false }
			});
			// An Overtime1 rate of 125 that starts after 8 hours; a positive return is the new
			// row's id.
			Assert.True(DB.InsertPayment(new TAPaymentInfo { IdSchedule = schedule, eLevel = eTAHourLevel.Overtime1, dFromHours = 8, dRate = 125 }) > 0);
			// A second rate for the same level of the same schedule is refused.
			Assert.Equal(0, DB.InsertPayment(new TAPaymentInfo { IdSchedule = schedule, eLevel = eTAHourLevel.Overtime1, dRate = 150 }));
			Assert.Single(DB.GetPaymentsBySchedule(schedule));

			int group = DB.InsertTimegroup(new TATimegroupInfo { tDesc = "Office", IdSchedule = schedule, IdUsers = new[] { ann, bob } });
			int entry = 9101, exit = 9102;
			// The entry reader's bIn flag is true and the exit reader's is false; the computation
			// pairs an entry with the exit that follows it.
			DB.InsertTAReaders(new TAReadersInfo { IdTimegroup = group, IdReader = entry, bIn = true });
			DB.InsertTAReaders(new TAReadersInfo { IdTimegroup = group, IdReader = exit, bIn = false });

			// Monday 7 December 2026: Ann comes at 9:00, leaves for lunch 12:00-12:30 and goes at
			// 17:15; a passage at another reader does not count. Bob does not come.
			DateTime monday = new DateTime(2026, 12, 7);
			DB.MassInsertEvent(new[]
			{
				new EventPanelInfo { IdReader = entry, IdEmpNum = ann, dtEventReal = monday.AddHours(9) },
				new EventPanelInfo { IdReader = exit, IdEmpNum = ann, dtEventReal = monday.AddHours(12) },
				new EventPanelInfo { IdReader = 9199, IdEmpNum = ann, dtEventReal = monday.AddHours(12.2) },
				new EventPanelInfo { IdReader = entry, IdEmpNum = ann, dtEventReal = monday.AddHours(12.5) },
				new EventPanelInfo { IdReader = exit, IdEmpNum = ann, dtEventReal = monday.AddHours(17.25) }
			});
			// The report spans Monday 7 and Tuesday 8 December for both users of the group.
			var report = new TAReportInfo { tDesc = "Week 50", eType = eTAReportType.Attendance, dtFrom = monday, dtTo = monday.AddDays(1), IdTimegroup = group, IdUsers = new[] { ann, bob } };
			// InsertTAReport returns the id rather than setting it, so it is copied back before
			// the report is used.
			report.ID = DB.InsertTAReport(report);
			EmployeeInfo[] users = DB.GetEmployeesByReport(report);
			// Sorted before comparing, so the order in which users are returned does not matter.
			Assert.Equal(new[] { ann, bob }, users.Select(u => u.ID).OrderBy(id => id));

			// Writes one preview per user per day, plus detail rows for the counted events of each
			// preview.
			DB.ComputeTAEvents(report, users);

			TAPreviewInfo[] annDays = DB.GetPreviewByUser(report.ID, ann);
			// Two days of the report: Monday worked, Tuesday absent.
			Assert.Equal(2, annDays.Length);
			Assert.Equal(monday.AddHours(9), annDays[0].dtIn);
			Assert.Equal(monday.AddHours(17.25), annDays[0].dtOut);
			// 9:00 to 12:00 is 180 minutes and 12:30 to 17:15 is 285, so 465; the passage at
			// reader 9199 counts neither way.
			Assert.Equal(465, annDays[0].iMinutes);
			// The four passages at the group's entry and exit readers; the one at 9199 is left
			// out.
			Assert.Equal(4, DB.GetDetailByPreview(annDays[0].ID).Length);
			Assert.True(annDays[1].bAbsent);
			// Ann's Tuesday plus Bob's Monday and Tuesday give three absences.
			Assert.Equal(3, DB.GetTAPreviewAbsenceDS(report.ID).Tables[0].Rows.Count);
			// Two users times two days gives four preview rows.
			Assert.Equal(4, DB.GetTAPreviewDS(report.ID).Tables[0].Rows.Count);

			// The last exit corrected by hand to 17:45 gives half an hour more.
			TADetailsInfo last = DB.GetDetailByPreview(annDays[0].ID).Last();
			last.dtEvent = monday.AddHours(17.75);
			// Updating a detail recomputes its day: 12:30 to 17:45 is 315 minutes, plus 180 gives
			// 495.
			DB.UpdateDetailGrid(last);
			Assert.Equal(495, DB.GetPreviewByUser(report.ID, ann)[0].iMinutes);

			// Deleting the report also removes its previews.
			DB.DeleteTAReport(report.ID);
			Assert.Null(DB.GetTAReportById(report.ID));
			Assert.Empty(DB.GetPreviewByUser(report.ID, ann));
		}

		[Fact]
		public void UserFieldsKeepTheirListsAndAListOfAMissingFieldIsRefused()
		{
			var field = new UserFieldInfo { tDesc = "Car colour", bList = true };
			// The field is passed in the first array with the two other arrays empty; the
			// assertion after it shows the new id is written back into the same object.
			DB.MassUpdateUserFields(new[] { field }, new UserFieldInfo[0], new UserFieldInfo[0]);
			Assert.True(field.ID > 0);
			// Returns the list values with their new ids filled in.
			UserFieldListInfo[] values = DB.InsertUserFieldListList(new[] { new UserFieldListInfo { IdField = field.ID, tDesc = "Red" }, new UserFieldListInfo { IdField = field.ID, tDesc = "Blue" } });
			Assert.Equal(2, DB.GetUserFieldListByField(field.ID).Length);
			Assert.All(values, v => Assert.True(v.ID > 0));
			// A value for a field that does not exist is not stored.
			Assert.Equal(0, DB.InsertUserFieldList(new UserFieldListInfo { IdField = field.ID + 1000, tDesc = "Green" }));

			// Deleting the field also removes its list values.
			DB.DeleteUserFieldByID(field.ID);
			Assert.Null(DB.GetUserFieldByFieldID(field.ID));
			Assert.Empty(DB.GetUserFieldListByField(field.ID));
		}

		[Fact]
		public void HlxEventsReadTwiceAreSavedOnce()
		{
			DateTime when = new DateTime(2026, 12, 8, 10, 0, 0);
			// Events count as the same when panel, event number and date are equal.
			HlxEventInfo[] first = DB.InsertHlxEvent(new[] { new HlxEventInfo { PanelId = 9301, EventNum = 1, EventDate = when }, new HlxEventInfo { PanelId = 9301, EventNum = 2, EventDate = when } });
			Assert.All(first, e => Assert.True(e.SavedNow));
			HlxEventInfo[] second = DB.InsertHlxEvent(new[] { new HlxEventInfo { PanelId = 9301, EventNum = 2, EventDate = when }, new HlxEventInfo { PanelId = 9301, EventNum = 3, EventDate = when } });
			// Event 2 was already stored, so only event 3 is saved now, leaving three events for
			// the panel.
			Assert.Equal(new[] { false, true }, second.Select(e => e.SavedNow));
			Assert.Equal(3, DB.GetHlxEventsByPanel(9301).Length);

			HLXDoorRemoteActivationInfo link = DB.InsertHLXDoorRemoteActivationInfo(new HLXDoorRemoteActivationInfo { HLXId = 9301, DoorId = 9302, eRemoteActivation = eRemoteActivationType.Disarm });
			Assert.Equal(link.ID, DB.GetHLXDoorRemoteActivationInfoLinkByDoor(9302).Single().ID);
			// Deleting by HLX id removes the link that was found by its door.
			DB.DeleteHLXDoorRemoteActivationInfoHLXId(9301);
			Assert.Empty(DB.GetHLXDoorRemoteActivationInfoLinkByDoor(9302));
		}

		[Fact]
		public void TimeZonesAndUserStatusesAreKept()
		{
			int tz = DB.InsertTimezone(new TimezoneInfo { tDesc = "Nights" });
			// The time zone exists only until it is deleted.
			Assert.True(DB.CheckTimeZone(tz));
			DB.DeleteTimezone(tz);
			Assert.False(DB.CheckTimeZone(tz));

			// Both statuses are for the same panel and user; one row is kept, holding the later
			// counter of 2.
			DB.UpdateUserStatuses(new[] { new UserStatusInfo { PanelId = 9401, IdEmp = 9402, bCounter = true, iCounter = 3 }, new UserStatusInfo { PanelId = 9401, IdEmp = 9402, bCounter = true, iCounter = 2 } });
			Assert.Equal(2, DB.GetUserStatusByPanel(9401).Single().iCounter);
			// Deleting by panel removes the row that was also reachable through the user.
			DB.DeleteUserStatusByPanel(9401);
			Assert.Empty(DB.GetUserStatusByUser(9402));
		}
	}
}
