using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The readers of the time groups.
	/// </summary>
	public class TAReadersDB : BaseDB<TAReadersDB>
	{
		protected override string[] Schema
		{
			get { return new[] { EntityTable("TAReaders", "IdTimegroup INTEGER NOT NULL") }; }
		}

		public override int GetFreeID()
		{
			return FreeId("TAReaders");
		}

		public TAReadersInfo[] GetTAReadersByTimegroup(int IdTimegroup)
		{
			return Select<TAReadersInfo>("TAReaders", "IdTimegroup = @p0", IdTimegroup);
		}

		/// <summary>
		/// Adds a reader to a time group and returns the row's id; a reader the group has already
		/// is given its new direction.
		/// </summary>
		public int InsertTAReaders(TAReadersInfo TAReaders)
		{
			TAReadersInfo old = GetTAReadersByTimegroup(TAReaders.IdTimegroup).FirstOrDefault(r => r.IdReader == TAReaders.IdReader);
			TAReaders.ID = old != null ? old.ID : 0;
			return Save("TAReaders", TAReaders, "IdTimegroup", TAReaders.IdTimegroup);
		}

		/// <summary>
		/// Deletes the readers of a time group.
		/// </summary>
		public void DeleteTAReaders(int IdTimegroup)
		{
			Delete("TAReaders", "IdTimegroup = @p0", IdTimegroup);
		}
	}
}
