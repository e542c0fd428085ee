/*
 * Keeps interlink records in the Interlinks table: reads all of them or one by id, inserts,
 * updates after checking the row exists, and deletes by id.
 */
using System;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The links between panels kept by the server.
	/// </summary>
	public class InterlinkDB : BaseDB<InterlinkDB>
	{
		protected override string[] Schema
		{
			get { return new[] { EntityTable("Interlinks") }; }
		}

		public override int GetFreeID()
		{
			return FreeId("Interlinks");
		}

		public InterlinkInfo[] GetInterlinks()
		{
			return Select<InterlinkInfo>("Interlinks");
		}

		public InterlinkInfo GetInterlinkById(int id)
		{
			return SelectById<InterlinkInfo>("Interlinks", id);
		}

		public int InsertInterlink(InterlinkInfo info)
		{
			// Any ID the caller set is cleared before saving, and the method returns what Save
			// gives back.
			info.ID = 0;
			return Save("Interlinks", info);
		}

		public void UpdateInterlink(InterlinkInfo info)
		{
			// An unknown ID throws ArgumentException before anything is saved.
			if (GetInterlinkById(info.ID) == null)
				throw new ArgumentException("No interlink " + info.ID);
			Save("Interlinks", info);
		}

		public void DeleteInterlink(int camopid)
		{
			Delete("Interlinks", "ID = @p0", camopid);
		}
	}
}
