/*
 * These tests exercise ServerDatabase's card, access-group, access-area, user-photo and camera
 * calls against the shared database that DatabaseFixture provides, using codes and ids in their
 * own range (site 71, card 710001, reader and user 7101). Each test inserts what it needs and
 * asserts on what the read calls return. Tests that listen to ServerDatabase events attach inside
 * try and detach in finally. The database object outlives the test, so a handler left attached
 * would keep collecting from later tests in the collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;
using Xunit;

namespace Server.Tests
{
	/// <summary>
	/// Cards, access rules, user photos and video settings, through ServerDatabase as the program
	/// calls it.
	/// </summary>
	[Collection("Database")]
	public class DataLayerAccessTests
	{
		/// <summary>
		/// Injected because the class is in the "Database" collection, so it is the fixture shared
		/// by every class in that collection.
		/// </summary>
		private readonly DatabaseFixture fixture;

		public DataLayerAccessTests(DatabaseFixture fixture)
		{
			this.fixture = fixture;
		}

		/// <summary>
		/// Reads fixture.DB on each use instead of keeping a copy of it.
		/// </summary>
		private ServerDatabase DB
		{
			get { return fixture.DB; }
		}

		[Fact]
		public void CardsAreFoundByCodeAndAnAutomationShowsEachCardOnce()
		{
			int card = DB.InsertCard(new CardInfo { iCardCode = 710001, iSiteCode = 71 });
			Assert.True(card > 0);
			Assert.True(DB.CardExist(710001, 71));
			// The same code under site 72 is not found, so a card is matched on both code and
			// site.
			Assert.False(DB.CardExist(710001, 72));
			// The three trailing arguments are passed as 0; the lookup still returns the card just
			// inserted.
			Assert.Equal(card, DB.GetCardByCodes(710001, 71, 0, 0, 0).ID);
			// This range starts below card 710001 and the next one starts just above it, and only
			// this one is reported as not free.
			Assert.False(DB.GetIfCardsFree(709995, 10, 0, 71, 0, 0));
			Assert.True(DB.GetIfCardsFree(710002, 10, 0, 71, 0, 0));
			// Of the two cards given, only 710001 at site 71 is stored, so it is the one returned.
			Assert.Equal(710001UL, DB.CardsExist(new[] { new CardInfo { iCardCode = 1, iSiteCode = 71 }, new CardInfo { iCardCode = 710001, iSiteCode = 71 } }).iCardCode);

			// A card that does not exist is not found.
			Assert.Null(DB.GetCardById(card + 1000));

			// The second id names no card, and the automation lists only the card that exists.
			int automation = DB.InsertCardAutomation(new CardAutomationInfo { tDesc = "Expiring", IdCards = new[] { card, card + 1000 } });
			CardAutomationInfo withCards = DB.GetCardAutomationsWithCards(true).Single(a => a.ID == automation);
			Assert.Equal(new[] { card }, withCards.Cards.Select(c => c.ID));
			// With true, the automation drops out once its only card is marked shown; with false,
			// the shown card is still listed.
			DB.MarkCardsAsShown(new[] { card }, automation);
			Assert.DoesNotContain(DB.GetCardAutomationsWithCards(true), a => a.ID == automation);
			Assert.Single(DB.GetCardAutomationsWithCards(false).Single(a => a.ID == automation).Cards);

			int design = DB.InsertCardClubDesign(new CardClubDesignInfo { tDesc = "Gold" });
			Assert.True(DB.GetCardClubDesignsExist());
			DB.UpdateCardClubDesign(new CardClubDesignInfo { ID = design, tDesc = "Silver" });
			Assert.Equal("Silver", DB.GetCardClubDesignById(design).tDesc);
			// A design field is deleted right after it is inserted, and the lookup by its id then
			// returns null.
			int field = DB.InsertCardDesignField(new CardDesignFieldInfo { tDesc = "Name" });
			DB.DeleteCardDesignField(field);
			Assert.Null(DB.GetCardDesignFieldById(field));
		}

		[Fact]
		public void AnAccessGroupKeepsItsReaderTimeZonesAndACarParkItsCounters()
		{
			int group = DB.InsertAccGrp(new AccGrpInfo { tDesc = "Staff" });
			// Reader 7101 gets time zone 2 and reader 7102 gets time zone 0. The counts below show
			// that a rule with time zone 0 is not counted.
			DB.InsertAccReaderTZ(new AccReaderTZInfo { IdAccessGroup = group, IdTimeZone = 2, IdReader = 7101 });
			DB.InsertAccReaderTZ(new AccReaderTZInfo { IdAccessGroup = group, IdTimeZone = 0, IdReader = 7102 });
			Assert.Equal(1, DB.GetReadresTZNumByAccessGroupReader(group, 7101));
			Assert.Equal(0, DB.GetReadresTZNumByAccessGroupReader(group, 7102));
			Assert.Single(DB.GetAccReadresNotNeverByAccTZ(group));
			Assert.Contains(DB.GetAccessGrp(), g => g.ID == group && g.tDesc == "Staff");
			// Deleting the group also removes its reader rows, so GetReadresTZByAcc comes back
			// empty.
			DB.DeleteAccGrp(group);
			Assert.Null(DB.GetAccessGrpById(group));
			Assert.Empty(DB.GetReadresTZByAcc(group));

			var changed = new List<EntitiesChangedEventArgs>();
			EventHandler<EntitiesChangedEventArgs> onChanged = (s, e) => changed.Add(e);
			DB.EntitiesChanged += onChanged;
			try
			{
				int park = DB.InsertAccessArea(new AccAreaInfo { tDesc = "Car park", IsParking = true, iCarParkingMaxCounter = 40 });
				int inner = DB.InsertAccessArea(new AccAreaInfo { tDesc = "Level 1", IdParent = park });
				// Only the id and the current counter are set here, yet the stored maximum stays
				// at 40, so this update writes the current counter alone.
				DB.UpdateAccessAreaCounter(new AccAreaInfo { ID = park, iCarParkingCurrCounter = 12 });
				AccAreaInfo stored = DB.GetAccessAreaByID(park);
				Assert.Equal(12, stored.iCarParkingCurrCounter);
				Assert.Equal(40, stored.iCarParkingMaxCounter);
				Assert.Contains(changed, e => e.Type == EntityType.AccessArea && e.Action == EntityAction.Update && e.Entities[0].ID == park);

				// Deleting the parent area leaves its child in place with IdParent set to 0.
				DB.DeleteAccessArea(park);
				Assert.Null(DB.GetAccessAreaByID(park));
				Assert.Equal(0, DB.GetAccessAreaByID(inner).IdParent);
			}
			finally
			{
				DB.EntitiesChanged -= onChanged;
			}
		}

		[Fact]
		public void AUsersPhotoIsKeptApart()
		{
			// The photo is stored by user number alone; the user is never inserted in this test.
			DB.UpdateEmployeePictureById(7101, new byte[] { 1, 2, 3 });
			Assert.Equal(new byte[] { 1, 2, 3 }, DB.GetEmployeePictureByID(7101));
			// The check passes only when every listed user has a photo. Adding 7102, who has no
			// photo and no user record, makes it fail.
			Assert.True(DB.UsersWithPhotoValidation(new[] { 7101 }));

			// A user without a photo, or who does not exist, fails the check.
			Assert.False(DB.UsersWithPhotoValidation(new[] { 7101, 7102 }));
			Assert.Null(DB.GetEmployeeInfoByNumber(7102));
		}

		[Fact]
		public void CamerasTheirOptionsAndSnapshotsAreStoredAndAnnounced()
		{
			var updated = new List<EntityEventArgs>();
			var snapshots = new List<EntityEventArgs>();
			EventHandler<EntityEventArgs> onUpdated = (s, e) => updated.Add(e);
			EventHandler<EntityEventArgs> onSnapshot = (s, e) => snapshots.Add(e);
			DB.CamerasUpdated += onUpdated;
			DB.SnapshotAdded += onSnapshot;
			try
			{
				// The insert returns the camera with its new ID and raises CamerasUpdated exactly
				// once.
				CameraViTraxInfo camera = DB.InsertCameraViTrax(new CameraViTraxInfo { tDesc = "Gate", ServerVitraxId = 71, bLPREnabled = true });
				Assert.True(camera.ID > 0);
				Assert.Single(updated);
				Assert.Contains(DB.GetCamerasLPR(), c => c.ID == camera.ID);
				Assert.Contains(DB.GetCameraViTraxByVitraxServerId(71), c => c.ID == camera.ID);

				DB.InsertCameraOptions(new CameraOptionsInfo { IdCamera = camera.ID, eCameraType = eCameraType.Vitrax, tPcName = "DESK1" });
				// The options were stored for "DESK1" and are found with "desk1", so the PC name
				// is matched without regard to case.
				Assert.NotNull(DB.GetCameraOptionsByCameraAndPC(camera.ID, "desk1", eCameraType.Vitrax));
				Assert.Empty(DB.GetCameraOptionsByCamera(camera.ID, eCameraType.HikVision));

				var taken = new DateTime(2024, 5, 6, 7, 8, 9);
				DB.InsertCameraSnapshots(new CameraSnapshotsInfo { IdCamera = camera.ID, eCameraType = eCameraType.Vitrax, IdEvent = 7101, tPcName = "DESK1", dtDate = taken });
				Assert.Single(snapshots);
				// A window from one minute before up to exactly the snapshot's time still finds
				// it, so the upper bound is inclusive.
				Assert.Single(DB.GetCameraSnapshotsByCameraAndDate(camera.ID, taken.AddMinutes(-1), taken, eCameraType.Vitrax));
				Assert.Equal(camera.ID, DB.GetFirstCameraSnapshotByEventId(7101).IdCamera);

				// Deleting by ViTrax server 71 removes every camera tied to that server, including
				// this one.
				DB.DeleteCameraViTraxByVitraxServer(71);
				Assert.Null(DB.GetCameraViTraxById(camera.ID));
			}
			finally
			{
				DB.CamerasUpdated -= onUpdated;
				DB.SnapshotAdded -= onSnapshot;
			}
		}
	}
}
