using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The events the panels, cameras and licence-plate readers report. Dates, the panel, reader, user and camera, the alarm mark and what tells a panel's events apart (type, sub-type, source, number) are real columns, so that events can be read and deleted by date and kind.
	/// </summary>
	public class EventDB : BaseDB<EventDB>
	{
		private const string Columns = "ID, dtEventReal, IdPanel, IdReader, IdEmpNum, CameraId, iEventType, bAlarm, iEventSubType, iEventSource, iEventNum, Data";

		/// <summary>
		/// Access events: those at a reader or of a user.
		/// </summary>
		private const string Access = "(IdReader > 0 OR IdEmpNum > 0)";

		protected override string[] Schema
		{
			get
			{
				return new[]
				{
					"CREATE TABLE IF NOT EXISTS Events (ID INTEGER PRIMARY KEY, dtEventReal INTEGER NOT NULL, IdPanel INTEGER NOT NULL, " +
						"IdReader INTEGER NOT NULL, IdEmpNum INTEGER NOT NULL, CameraId INTEGER NOT NULL, iEventType INTEGER NOT NULL, " +
						"bAlarm INTEGER NOT NULL, iEventSubType INTEGER NOT NULL, iEventSource INTEGER NOT NULL, iEventNum INTEGER NOT NULL, Data BLOB NOT NULL)",
					"CREATE INDEX IF NOT EXISTS IX_Events_dtEventReal ON Events (dtEventReal)",
					"CREATE INDEX IF NOT EXISTS IX_Events_IdPanel ON Events (IdPanel, dtEventReal)"
				};
			}
		}

		/// <summary>
		/// The column values of an event, in the order of Columns.
		/// </summary>
		private static object[] Values(EventPanelInfo info)
		{
			return new object[] { info.ID, info.dtEventReal.Ticks, info.IdPanel, info.IdReader, info.IdEmpNum, info.CameraId, (int)info.iEventType, info.bAlarm ? 1 : 0, (int)info.iEventSubType, (int)info.iEventSource, info.iEventNum, Serialize(info) };
		}

		private static string InsertSql
		{
			get { return "INSERT OR REPLACE INTO Events (" + Columns + ") VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11)"; }
		}

		/// <summary>
		/// Stores one event and gives it its id. An event without an upload date gets now.
		/// </summary>
		public EventPanelInfo InsertEvent(EventPanelInfo info)
		{
			MassInsertEvent(new[] { info });
			return info;
		}

		/// <summary>
		/// Stores many events in one transaction: all of them or, on an error, none.
		/// </summary>
		public void MassInsertEvent(EventPanelInfo[] evnts)
		{
			if (evnts == null)
				throw new ArgumentNullException(nameof(evnts));
			using (var con = Open())
			{
				try
				{
					InTransaction(con, () =>
					{
						int next = NextId(con, "Events");
						foreach (EventPanelInfo info in evnts)
						{
							if (info.ID <= 0)
								info.ID = next++;
							else if (info.ID >= next)
								next = info.ID + 1;
							if (info.dtEventUpload == EventPanelInfo.UNKNOWN_DATE)
								info.dtEventUpload = DateTime.Now;
							Execute(con, InsertSql, Values(info));
						}
					});
				}
				catch
				{
					foreach (EventPanelInfo info in evnts)
						if (info != null)
							info.ID = 0;
					throw;
				}
			}
		}

		/// <summary>
		/// Marks a stored event as an alarm.
		/// </summary>
		internal void SetAlarm(EventPanelInfo info)
		{
			info.bAlarm = true;
			if (info.ID > 0)
				Execute("UPDATE Events SET bAlarm = 1, Data = @p1 WHERE ID = @p0", info.ID, Serialize(info));
		}

		public EventPanelInfo GetEvent(int id)
		{
			return SelectById<EventPanelInfo>("Events", id);
		}

		/// <summary>
		/// The last limit events that match where, dated from from to to (both included), in date order.
		/// </summary>
		private EventPanelInfo[] Read(string where, DateTime from, DateTime to, int limit)
		{
			return Query(r => (EventPanelInfo)Deserialize((byte[])r["Data"]),
				"SELECT Data FROM (SELECT ID, dtEventReal, Data FROM Events WHERE dtEventReal >= @p0 AND dtEventReal <= @p1 AND " + where +
				" ORDER BY dtEventReal DESC, ID DESC LIMIT @p2) ORDER BY dtEventReal, ID", from.Ticks, to.Ticks, limit).ToArray();
		}

		/// <summary>
		/// Access events (at a reader or of a user).
		/// </summary>
		public EventPanelInfo[] GetEventsAccess(DateTime from, DateTime to, int limit)
		{
			return Read(Access, from, to, limit);
		}

		/// <summary>
		/// The archive: every event other than access and camera events (inputs, outputs, panels, the system).
		/// </summary>
		public EventPanelInfo[] GetEventsArchive(DateTime from, DateTime to, int limit)
		{
			return Read("NOT " + Access + " AND CameraId = 0", from, to, limit);
		}

		/// <summary>
		/// Events of cameras and licence-plate readers.
		/// </summary>
		public EventPanelInfo[] GetEventsCameras(DateTime from, DateTime to, int limit)
		{
			return Read("CameraId > 0", from, to, limit);
		}

		/// <summary>
		/// Events that raised an alarm.
		/// </summary>
		public EventPanelInfo[] GetEventsAlarms(DateTime from, DateTime to, int limit)
		{
			return Read("bAlarm = 1", from, to, limit);
		}

		public EventPanelInfo[] GetEventsAll(DateTime from, DateTime to, int limit)
		{
			return Read("1 = 1", from, to, limit);
		}

		/// <summary>
		/// The last limit access events of a user, in date order.
		/// </summary>
		public EventPanelInfo[] GetEventsAccessByUserID(int IdEmpNum, int limit)
		{
			return Read("IdEmpNum = @p3", DateTime.MinValue, DateTime.MaxValue, limit, IdEmpNum);
		}

		private EventPanelInfo[] Read(string where, DateTime from, DateTime to, int limit, object value)
		{
			return Query(r => (EventPanelInfo)Deserialize((byte[])r["Data"]),
				"SELECT Data FROM (SELECT ID, dtEventReal, Data FROM Events WHERE dtEventReal >= @p0 AND dtEventReal <= @p1 AND " + where +
				" ORDER BY dtEventReal DESC, ID DESC LIMIT @p2) ORDER BY dtEventReal, ID", from.Ticks, to.Ticks, limit, value).ToArray();
		}

		/// <summary>
		/// Deletes the events of a camera from one source (eEventLocation): camera ids of different
		/// kinds overlap, and the source tells them apart.
		/// </summary>
		public void DeleteCameraEvents(int cameraId, byte source)
		{
			int[] ids = Query(r => (EventPanelInfo)Deserialize((byte[])r["Data"]), "SELECT Data FROM Events WHERE CameraId = @p0", cameraId)
				.Where(e => e.iEventSource == source).Select(e => e.ID).ToArray();
			foreach (int id in ids)
				Delete("Events", "ID = @p0", id);
		}

		/// <summary>
		/// Deletes the events dated before dt, or every event when hasdate is false.
		/// </summary>
		public void DeleteEvent(bool hasdate, DateTime dt)
		{
			if (hasdate)
				Delete("Events", "dtEventReal < @p0", dt.Ticks);
			else
				Delete("Events", "1 = 1");
		}

		/// <summary>
		/// Where on its panel an event happened. The event is placed on the panel (its id, and its
		/// description when the event has none yet). A source above 32 is a reader of the panel,
		/// 33 its reader 1 (as the AC-825 event acknowledgement counts them): the event is placed
		/// at it and named by it, and the reader is the result; for other sources it is null.
		/// </summary>
		public BaseEntityInfo EventLocation(byte evnts, int pnl, ref EventPanelInfo evnt_pnl, string pnlDesc)
		{
			if (evnt_pnl == null)
				evnt_pnl = new EventPanelInfo();
			evnt_pnl.IdPanel = pnl;
			evnt_pnl.iEventSource = evnts;
			ReaderInfo reader = evnts > 32 ? ReaderDB.Instance.GetReaderBySlot((byte)(evnts - 32), pnl) : null;
			if (reader != null)
			{
				evnt_pnl.IdReader = reader.ID;
				evnt_pnl.ReaderInfo = reader;
			}
			if (string.IsNullOrWhiteSpace(evnt_pnl.tDesc))
				evnt_pnl.tDesc = reader?.tDesc ?? pnlDesc ?? string.Empty;
			return reader;
		}

		/// <summary>
		/// The date of a panel's last event, or EventPanelInfo.UNKNOWN_DATE when it has none.
		/// </summary>
		/// <summary>
		/// Deletes the events stored twice (a panel may send an event again when its
		/// acknowledgement was lost): of the events with the same time, panel, reader, user, type,
		/// sub-type, source and number, the first stored is kept. Returns how many were deleted.
		/// </summary>
		public int ClearDuplicateEvents()
		{
			return Execute("DELETE FROM Events WHERE ID NOT IN (SELECT MIN(ID) FROM Events " +
				"GROUP BY dtEventReal, IdPanel, IdReader, IdEmpNum, iEventType, iEventSubType, iEventSource, iEventNum)");
		}

		public DateTime GetDateOfLastEvent(int pnlid)
		{
			object ticks = Scalar("SELECT MAX(dtEventReal) FROM Events WHERE IdPanel = @p0", pnlid);
			return ticks == null ? EventPanelInfo.UNKNOWN_DATE : new DateTime(Convert.ToInt64(ticks));
		}
	}
}
