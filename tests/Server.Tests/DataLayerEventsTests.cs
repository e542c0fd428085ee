/*
 * These tests reach ServerDatabase.Instance directly rather than the fixture's DB property. Events
 * are inserted one at a time and in bulk, read back through the per-kind queries, and then deleted
 * by date. Further tests cover system messages, status maps with their items and background
 * images, operator passwords, company details and colours.
 */
using System;
using System.Linq;
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;
using Xunit;

namespace Server.Tests
{
    /// <summary>
    /// Events and messages, and the operators, company details and colours of the administration,
    /// through ServerDatabase as the program calls it, on the fixture's temporary database.
    /// Each test uses its own dates or records, since the tests share one database.
    /// </summary>
    [Collection("Database")]
    public class DataLayerEventsTests
    {
        private readonly ServerDatabase db;

        /// <summary>
        /// The fixture argument is not stored; asking for it only makes xUnit set up the shared
        /// database before these tests run.
        /// </summary>
        public DataLayerEventsTests(DatabaseFixture fixture)
        {
            db = ServerDatabase.Instance;
        }

        [Fact]
        public void Events_inserted_one_and_many_are_read_back_by_kind_and_deleted_by_date()
        {
            var t0 = new DateTime(2031, 3, 1, 8, 0, 0);
            // The returned event has its new ID and a tFullName taken from tDesc.
            EventPanelInfo access = db.InsertEvent(new EventPanelInfo { IdPanel = 1, IdReader = 2, IdEmpNum = 7, dtEventReal = t0, tDesc = "Front door" });
            // The batch holds an input event of type 3, an event of camera 4 and an event of
            // reader 1, one minute apart after t0.
            db.MassInsertEvent(new[]
            {
                new EventPanelInfo { IdPanel = 1, iEventType = 3, dtEventReal = t0.AddMinutes(1), tDesc = "Input 1" },
                new EventPanelInfo { IdPanel = 1, CameraId = 4, dtEventReal = t0.AddMinutes(2) },
                new EventPanelInfo { IdPanel = 1, IdReader = 1, dtEventReal = t0.AddMinutes(3) }
            });
            // After this call, the first event is the one that GetEventsAlarms returns.
            db.GetAlarmsLinkHandler(access, "");

            DateTime to = t0.AddHours(1);
            Assert.True(access.ID > 0);
            Assert.Equal("Front door", access.tFullName);
            Assert.Equal(4, db.GetEventsAll(t0, to).Length);
            // Only the two events that name a reader (t0 on reader 2, t0+3 on reader 1) count as
            // access events; the input and camera events do not.
            Assert.Equal(new[] { t0, t0.AddMinutes(3) }, db.GetEventsAccess(t0, to).Select(e => e.dtEventReal));
            Assert.Equal("Input 1", db.GetEventsArchive(t0, to).Single().tDesc);
            Assert.Equal(4, db.GetEventsCameras(t0, to).Single().CameraId);
            Assert.Equal(access.ID, db.GetEventsAlarms(t0, to).Single().ID);
            // The extra argument 1 keeps only the event of reader 1, since both events share panel
            // 1.
            Assert.Equal(t0.AddMinutes(3), db.GetEventsAccess(t0, to, 1).Single().dtEventReal);

            // Events before t0+2 are deleted: t0 and t0+1 go, while the event at exactly t0+2
            // stays, so the bound is exclusive.
            db.DeleteEvent(true, t0.AddMinutes(2));
            Assert.Equal(new[] { t0.AddMinutes(2), t0.AddMinutes(3) }, db.GetEventsAll(t0, to).Select(e => e.dtEventReal));
        }

        [Fact]
        public void MassInsertEvent_stores_all_events_or_none()
        {
            var t0 = new DateTime(2032, 5, 1, 8, 0, 0);
            // The null entry makes the whole batch fail, so the valid event beside it is not
            // stored either.
            db.MassInsertEvent(new[] { new EventPanelInfo { IdPanel = 2, dtEventReal = t0 }, null });

            Assert.Empty(db.GetEventsAll(t0.AddDays(-1), t0.AddDays(1)));
        }

        [Fact]
        public void MassInsertEvent_tells_the_listeners_of_EventInserted()
        {
            var t0 = new DateTime(2033, 1, 1);
            EntityEventArgs told = null;
            EventHandler<EntityEventArgs> listener = (s, e) => told = e;
            db.EventInserted += listener;
            try
            {
                db.MassInsertEvent(new[] { new EventPanelInfo { IdPanel = 3, dtEventReal = t0 } });
            }
            finally
            {
                db.EventInserted -= listener;
            }

            Assert.NotNull(told);
            // A window with equal bounds, t0 to t0, still finds the event. The ID in the event's
            // entArr matches the ID of the stored row.
            Assert.Equal(db.GetEventsAll(t0, t0).Single().ID, told.entArr.Single().ID);
        }

        [Fact]
        public void A_panel_without_events_has_the_unknown_date_as_its_last()
        {
            db.InsertEvent(new EventPanelInfo { IdPanel = 4, dtEventReal = new DateTime(2030, 6, 1) });

            Assert.Equal(new DateTime(2030, 6, 1), db.GetDateOfLastEvent(4));
            // Panel 999 has no events, so UNKNOWN_DATE comes back instead of a date.
            Assert.Equal(EventPanelInfo.UNKNOWN_DATE, db.GetDateOfLastEvent(999));
        }

        [Fact]
        public void System_messages_are_written_and_read_by_date()
        {
            DateTime before = DateTime.Now.AddSeconds(-1);
            db.InsertMessageForm("Panel added", "Panel added", "Panel", "Panel", "Panel 9", "Panel 9", 9, "admin", 1, "Office", "", "");

            // The window runs from one second before the call to one second after it. Panel 9
            // picks this message out of any others written in that window.
            MessageInfo message = db.GetSystemEventsByDate(before, DateTime.Now.AddSeconds(1)).Single(m => m.IdPanel == 9);
            Assert.Equal("admin", message.tOperator);
            Assert.Equal("Panel 9", message.tDesc);
        }

        [Fact]
        public void Status_maps_keep_their_items_and_background_images()
        {
            int top = db.InsertStatusMap(new StatusMapInfo { tDesc = "Site" });
            // The floor is a child of the site and belongs to operator 5.
            int floor = db.InsertStatusMap(new StatusMapInfo { tDesc = "Floor 1", IdMapParent = top, IdOperator = 5 });
            db.InsertStatusMapItems(new[] { new StatusMapItemInfo { IdEntity = 1, iPosX = 10 }, new StatusMapItemInfo { IdEntity = 2 } }, floor);
            // SetImage stores the bytes as the floor's background and returns the new image id.
            int image = db.SetImage(floor, new byte[] { 0x89, 0x50, 0x4E, 0x47 });

            Assert.True(image > 0);
            Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47 }, db.GetStatusMapBackroundImage(floor));
            Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47 }, db.GetImage(image));
            StatusMapInfo seen = db.GetStatusMapRenewed(top, 5);
            Assert.Equal(new[] { 1, 2 }, seen.Children.Single().Items.Select(i => i.IdEntity));
            // Operator 6 gets the site with no children, so children are filtered by the operator
            // they belong to.
            Assert.Empty(db.GetStatusMapRenewed(top, 6).Children);

            // Deleting the top map also removes its child map, that map's image and its items.
            db.DeleteStatusMap(db.GetStatusMapsByID(top));
            Assert.Null(db.GetStatusMapsByID(floor));
            Assert.Null(db.GetImage(image));
            Assert.Empty(db.GetStatusMapItemByStatusMapID(floor));
        }

        [Fact]
        public void An_image_for_a_missing_status_map_is_refused()
        {
            // No status map has this id, so SetImage stores nothing and returns 0.
            Assert.Equal(0, db.SetImage(987654, new byte[] { 1 }));
        }

        [Fact]
        public void CheckPassword_refuses_a_wrong_password()
        {
            int id = db.InsertOperator(new OperatorInfo { tDesc = "Guard", tPassword = "s3cret" });

            Assert.Equal("Guard", db.CheckPassword("s3cret", id).tDesc);
            // The match is case-sensitive, and an unknown operator id also returns null.
            Assert.Null(db.CheckPassword("S3CRET", id));
            Assert.Null(db.CheckPassword("s3cret", id + 1000));
            // A read by id returns the password as empty, not as the stored value.
            Assert.Equal(string.Empty, db.GetOperatorById(id).tPassword);
        }

        [Fact]
        public void Updating_an_operator_keeps_its_password_unless_asked()
        {
            int id = db.InsertOperator(new OperatorInfo { tDesc = "Clerk", tPassword = "one" });
            // With false, the empty tPassword is ignored and "one" still works; with true, the
            // password is replaced by "two".
            db.UpdateOperator(new OperatorInfo { ID = id, tDesc = "Clerk 2", tPassword = "" }, false);
            Assert.NotNull(db.CheckPassword("one", id));

            db.UpdateOperator(new OperatorInfo { ID = id, tDesc = "Clerk 2", tPassword = "two" }, true);
            Assert.Null(db.CheckPassword("one", id));
            Assert.Equal("Clerk 2", db.CheckPassword("two", id).tDesc);
        }

        [Fact]
        public void Company_details_and_colours_are_kept()
        {
            db.UpdateCompanyDetails(new CompanyDetailsInfo { tCompanyName = "Acme", tPhone = "555" });
            ColorInfo colours = db.GetColor();
            // The stored colours are read, one value is changed, and the whole set is written
            // back, so the other colours keep their stored values.
            colours.cAlarm = 0x123456;
            db.UpdateColor(colours);

            Assert.Equal("Acme", db.GetCompanyDetails().tCompanyName);
            Assert.Equal(0x123456, db.GetColor().cAlarm);
        }
    }
}
