/*
 * Keeps the door warnings of client computers in the DoorWarnings table. Each row's door id is
 * also written to its own column, so lookups and deletes by door filter in SQL, while the lookup
 * by computer name filters that door's rows in memory. Inserting resets the id before saving;
 * updating first checks that the id is stored.
 */
using System;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The door warnings of the client computers.
	/// </summary>
	public class DoorWarningDB : BaseDB<DoorWarningDB>
	{
		protected override string[] Schema
		{
			// IdDoor gets its own column so that GetDoorWarningByDoor and DeleteDoorWarningByDoor
			// can filter on it in SQL.
			get { return new[] { EntityTable("DoorWarnings", "IdDoor INTEGER NOT NULL") }; }
		}

		public DoorWarningInfo[] GetDoorWarning()
		{
			return Select<DoorWarningInfo>("DoorWarnings");
		}

		public DoorWarningInfo GetDoorWarningById(int id)
		{
			return SelectById<DoorWarningInfo>("DoorWarnings", id);
		}

		public DoorWarningInfo[] GetDoorWarningByDoor(int camid)
		{
			return Select<DoorWarningInfo>("DoorWarnings", "IdDoor = @p0", camid);
		}

		/// <summary>
		/// The warning of a door on a client computer (name in any case), or null.
		/// </summary>
		public DoorWarningInfo GetDoorWarningByDoorAndPC(int camid, string pcname)
		{
			// The name is compared with case ignored, after the door's warnings are read; if
			// several match, the first is returned.
			return GetDoorWarningByDoor(camid).FirstOrDefault(w => string.Equals(w.tPCName, pcname, StringComparison.OrdinalIgnoreCase));
		}

		public int InsertDoorWarning(DoorWarningInfo info)
		{
			info.ID = 0;
			return Save("DoorWarnings", info, "IdDoor", info.IdDoor);
		}

		public void UpdateDoorWarning(DoorWarningInfo info)
		{
			// Updating an id that is not stored throws instead of saving.
			if (GetDoorWarningById(info.ID) == null)
				throw new ArgumentException("No door warning " + info.ID);
			Save("DoorWarnings", info, "IdDoor", info.IdDoor);
		}

		public void DeleteDoorWarning(int camopid)
		{
			Delete("DoorWarnings", "ID = @p0", camopid);
		}

		public void DeleteDoorWarningByDoor(int doorid)
		{
			// Removes every warning of the door, whatever the computer.
			Delete("DoorWarnings", "IdDoor = @p0", doorid);
		}
	}
}
