using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The reader time zones of the access groups: in which time zone the users of a group may
	/// pass a reader.
	/// </summary>
	public class AccReaderTZDB : BaseDB<AccReaderTZDB>
	{
		protected override string[] Schema
		{
			get { return new[] { EntityTable("AccReaderTZ", "IdAccessGroup INTEGER NOT NULL", "IdTimeZone INTEGER NOT NULL", "IdReader INTEGER NOT NULL") }; }
		}

		public AccReaderTZInfo[] GetAccReaderTZ()
		{
			return Select<AccReaderTZInfo>("AccReaderTZ");
		}

		/// <summary>
		/// The reader time zones of an access group.
		/// </summary>
		public AccReaderTZInfo[] GetReadresTZByAcc(int id)
		{
			return Select<AccReaderTZInfo>("AccReaderTZ", "IdAccessGroup = @p0", id);
		}

		/// <summary>
		/// The reader time zones of an access group that are not "never" (time zone 0).
		/// </summary>
		public AccReaderTZInfo[] GetAccReadresNotNeverByAccTZ(int id)
		{
			return Select<AccReaderTZInfo>("AccReaderTZ", "IdAccessGroup = @p0 AND IdTimeZone <> 0", id);
		}

		/// <summary>
		/// The readers an access group opens in a time zone.
		/// </summary>
		public AccReaderTZInfo[] GetReadresTZByAccTZ(int id, int tz)
		{
			return Select<AccReaderTZInfo>("AccReaderTZ", "IdAccessGroup = @p0 AND IdTimeZone = @p1", id, tz);
		}

		public AccReaderTZInfo[] GetReadresTZByAllParam(int id, int tz, int rdr)
		{
			return Select<AccReaderTZInfo>("AccReaderTZ", "IdAccessGroup = @p0 AND IdTimeZone = @p1 AND IdReader = @p2", id, tz, rdr);
		}

		/// <summary>
		/// The reader time zones of a reader, in every access group.
		/// </summary>
		public AccReaderTZInfo[] GetReadresTZByID(int id)
		{
			return Select<AccReaderTZInfo>("AccReaderTZ", "IdReader = @p0", id);
		}

		/// <summary>
		/// How many time zones an access group has on a reader: 0 when its users may never pass it.
		/// </summary>
		public int GetReadresTZNumByAccessGroupReader(int id, int rdr)
		{
			return GetReadresTZByAcc(id).Count(r => r.IdReader == rdr && r.IdTimeZone != 0);
		}

		/// <summary>
		/// Stores a new reader time zone and returns its id. The users of its access group are
		/// queued for the panels that keep them, since they carry their time zone of each reader.
		/// </summary>
		public int InsertAccReaderTZ(AccReaderTZInfo info)
		{
			info.ID = 0;
			int id = Save("AccReaderTZ", info, "IdAccessGroup", info.IdAccessGroup, "IdTimeZone", info.IdTimeZone, "IdReader", info.IdReader);
			EmployeesDB.Instance.DownloadAccessGroup(info.IdAccessGroup);
			return id;
		}

		/// <summary>
		/// Deletes a reader time zone; the users of its access group are queued again.
		/// </summary>
		public void DeleteAccReaderTZById(int id)
		{
			DeleteMassAccReaderTZ(new[] { new AccReaderTZInfo { ID = id } });
		}

		/// <summary>
		/// Deletes the reader time zones of an access group in the time zone info names; the users
		/// of the group are queued again.
		/// </summary>
		public void DeleteAccReaderTZByTZ(AccReaderTZInfo info)
		{
			if (Delete("AccReaderTZ", "IdAccessGroup = @p0 AND IdTimeZone = @p1", info.IdAccessGroup, info.IdTimeZone) > 0)
				EmployeesDB.Instance.DownloadAccessGroup(info.IdAccessGroup);
		}

		/// <summary>
		/// Deletes reader time zones by id; the users of each access group that lost one are
		/// queued again, once.
		/// </summary>
		public void DeleteMassAccReaderTZ(AccReaderTZInfo[] artz)
		{
			var groups = new HashSet<int>();
			foreach (AccReaderTZInfo info in artz)
			{
				AccReaderTZInfo stored = SelectById<AccReaderTZInfo>("AccReaderTZ", info.ID);
				if (stored == null)
					continue;
				Delete("AccReaderTZ", "ID = @p0", info.ID);
				groups.Add(stored.IdAccessGroup);
			}
			foreach (int group in groups)
				EmployeesDB.Instance.DownloadAccessGroup(group);
		}

		/// <summary>
		/// Deletes the reader time zones of an access group (that is deleted); its users are
		/// queued again, with no reader they may pass.
		/// </summary>
		internal void DeleteAccReaderTZByAcc(int id)
		{
			if (Delete("AccReaderTZ", "IdAccessGroup = @p0", id) > 0)
				EmployeesDB.Instance.DownloadAccessGroup(id);
		}
	}
}
