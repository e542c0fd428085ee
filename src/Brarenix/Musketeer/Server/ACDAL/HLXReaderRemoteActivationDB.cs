/*
 * Keeps the links between HLX panels and readers in HLXReaderRemoteActivations. The HLX panel id
 * and reader id are also written to their own columns, so the links of one HLX panel or of one
 * reader can be listed with a query on that column. Inserting always adds a new row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The links that have an HLX panel act when a user passes a reader.
	/// </summary>
	public class HLXReaderRemoteActivationDB : BaseDB<HLXReaderRemoteActivationDB>
	{
		protected override string[] Schema
		{
			get { return new[] { EntityTable("HLXReaderRemoteActivations", "HLXId INTEGER NOT NULL", "ReaderId INTEGER NOT NULL") }; }
		}

		public override int GetFreeID()
		{
			return FreeId("HLXReaderRemoteActivations");
		}

		public HLXReaderRemoteActivationInfo[] GetHLXReaderRemoteActivationInfoByHLX(int id)
		{
			return Select<HLXReaderRemoteActivationInfo>("HLXReaderRemoteActivations", "HLXId = @p0", id);
		}

		public HLXReaderRemoteActivationInfo[] GetHLXReaderRemoteActivationInfoLinkByReader(int id)
		{
			return Select<HLXReaderRemoteActivationInfo>("HLXReaderRemoteActivations", "ReaderId = @p0", id);
		}

		public HLXReaderRemoteActivationInfo GetHLXReaderRemoteActivationInfoLinkByID(int id)
		{
			return SelectById<HLXReaderRemoteActivationInfo>("HLXReaderRemoteActivations", id);
		}

		/// <summary>
		/// Stores a new link; returns it with its id.
		/// </summary>
		public HLXReaderRemoteActivationInfo InsertHLXReaderRemoteActivationInfo(HLXReaderRemoteActivationInfo info)
		{
			// Any id the caller set is dropped, so each call stores a new link rather than
			// overwriting one.
			info.ID = 0;
			// HLXId and ReaderId fill the columns that the two lookups above filter on.
			Save("HLXReaderRemoteActivations", info, "HLXId", info.HLXId, "ReaderId", info.ReaderId);
			return info;
		}
	}
}
