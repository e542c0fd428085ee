using System;
using System.Collections.Generic;
using System.Linq;
using Mono.Data.Sqlite;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The events read from the HLX panels' event logs. An event is known by its panel, its
	/// place in the log and its date, so that a log read again stores only what is new.
	/// </summary>
	public class HlxEventDB : BaseDB<HlxEventDB>
	{
		protected override string[] Schema
		{
			get
			{
				return new[]
				{
					"CREATE TABLE IF NOT EXISTS HlxEvents (ID INTEGER PRIMARY KEY, PanelId INTEGER NOT NULL, EventNum INTEGER NOT NULL, " +
						"EventDate INTEGER NOT NULL, Data BLOB NOT NULL)",
					"CREATE UNIQUE INDEX IF NOT EXISTS IX_HlxEvents_Key ON HlxEvents (PanelId, EventNum, EventDate)",
					"CREATE INDEX IF NOT EXISTS IX_HlxEvents_EventDate ON HlxEvents (EventDate)"
				};
			}
		}

		public HlxEventInfo[] GetHlxEvents()
		{
			return Query(r => (HlxEventInfo)Deserialize((byte[])r["Data"]), "SELECT Data FROM HlxEvents ORDER BY EventDate, ID").ToArray();
		}

		public HlxEventInfo GetHlxEvent(int id)
		{
			return SelectById<HlxEventInfo>("HlxEvents", id);
		}

		/// <summary>
		/// The events dated from dtFrom to dtTo, both included, in date order.
		/// </summary>
		public HlxEventInfo[] GetHlxEventsByDate(DateTime dtFrom, DateTime dtTo)
		{
			return Query(r => (HlxEventInfo)Deserialize((byte[])r["Data"]),
				"SELECT Data FROM HlxEvents WHERE EventDate >= @p0 AND EventDate <= @p1 ORDER BY EventDate, ID", dtFrom.Ticks, dtTo.Ticks).ToArray();
		}

		/// <summary>
		/// The events of one panel, in date order.
		/// </summary>
		public HlxEventInfo[] GetHlxEventsByPanel(int pnlid)
		{
			return Query(r => (HlxEventInfo)Deserialize((byte[])r["Data"]),
				"SELECT Data FROM HlxEvents WHERE PanelId = @p0 ORDER BY EventDate, ID", pnlid).ToArray();
		}

		/// <summary>
		/// Stores the events the database does not hold yet, in one transaction, and returns all of
		/// them: SavedNow tells which were stored now (they got their ids) and which were known.
		/// </summary>
		public HlxEventInfo[] InsertHlxEvent(HlxEventInfo[] infos)
		{
			if (infos == null)
				throw new ArgumentNullException(nameof(infos));
			using (SqliteConnection con = Open())
			{
				InTransaction(con, () =>
				{
					int next = NextId(con, "HlxEvents");
					foreach (HlxEventInfo info in infos)
					{
						object known;
						using (SqliteCommand cmd = Command(con, "SELECT ID FROM HlxEvents WHERE PanelId = @p0 AND EventNum = @p1 AND EventDate = @p2",
							new object[] { info.PanelId, info.EventNum, info.EventDate.Ticks }))
							known = cmd.ExecuteScalar();
						info.SavedNow = known == null || known == DBNull.Value;
						if (!info.SavedNow)
						{
							info.ID = Convert.ToInt32(known);
							continue;
						}
						info.ID = next++;
						Execute(con, "INSERT INTO HlxEvents (ID, PanelId, EventNum, EventDate, Data) VALUES (@p0, @p1, @p2, @p3, @p4)",
							info.ID, info.PanelId, info.EventNum, info.EventDate.Ticks, Serialize(info));
					}
				});
			}
			return infos;
		}
	}
}
