using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// What each workstation shows of the passages at each reader.
	/// </summary>
	public class ReaderAccessDB : BaseDB<ReaderAccessDB>
	{
		protected override string[] Schema
		{
			get { return new[] { EntityTable("ReaderAccess", "IdReader INTEGER NOT NULL", "tPCName TEXT NOT NULL") }; }
		}

		private int Store(ReaderAccessInfo info)
		{
			return Save("ReaderAccess", info, "IdReader", info.IdReader, "tPCName", info.tPCName ?? string.Empty);
		}

		public ReaderAccessInfo[] GetReaderAccess()
		{
			return Select<ReaderAccessInfo>("ReaderAccess");
		}

		public ReaderAccessInfo GetReaderAccessById(int id)
		{
			return SelectById<ReaderAccessInfo>("ReaderAccess", id);
		}

		public ReaderAccessInfo[] GetReaderAccessByReader(int rdr)
		{
			return Select<ReaderAccessInfo>("ReaderAccess", "IdReader = @p0", rdr);
		}

		/// <summary>
		/// The entries of a workstation (its name compared without regard to case).
		/// </summary>
		public ReaderAccessInfo[] GetReaderAccessByPcName(string pcname)
		{
			return Select<ReaderAccessInfo>("ReaderAccess", "tPCName = @p0 COLLATE NOCASE", pcname ?? string.Empty);
		}

		public ReaderAccessInfo GetReaderAccessByReaderAndPcName(int rdr, string pcname)
		{
			return Select<ReaderAccessInfo>("ReaderAccess", "IdReader = @p0 AND tPCName = @p1 COLLATE NOCASE", rdr, pcname ?? string.Empty).FirstOrDefault();
		}

		/// <summary>
		/// Stores a new entry and returns its id.
		/// </summary>
		public int InsertReaderAccess(ReaderAccessInfo info)
		{
			info.ID = 0;
			return Store(info);
		}

		public void UpdateReaderAccess(ReaderAccessInfo info)
		{
			if (GetReaderAccessById(info.ID) == null)
				throw new ArgumentException("No reader access " + info.ID);
			Store(info);
		}

		public void DeleteReaderAccess(int id)
		{
			Delete("ReaderAccess", "ID = @p0", id);
		}

		/// <summary>
		/// Deletes the entries of a reader on every workstation.
		/// </summary>
		public void DeleteReaderAccessByReader(int rdr)
		{
			Delete("ReaderAccess", "IdReader = @p0", rdr);
		}
	}
}
