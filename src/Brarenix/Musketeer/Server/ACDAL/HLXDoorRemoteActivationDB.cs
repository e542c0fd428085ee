using System;
using System.Collections.Generic;
using System.Linq;
using Mono.Data.Sqlite;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The links that have an HLX panel act when a user passes a door.
	/// </summary>
	public class HLXDoorRemoteActivationDB : BaseDB<HLXDoorRemoteActivationDB>
	{
		protected override string[] Schema
		{
			get { return new[] { EntityTable("HLXDoorRemoteActivations", "HLXId INTEGER NOT NULL", "DoorId INTEGER NOT NULL") }; }
		}

		public override int GetFreeID()
		{
			return FreeId("HLXDoorRemoteActivations");
		}

		/// <summary>
		/// The links of an HLX panel.
		/// </summary>
		public HLXDoorRemoteActivationInfo[] GetHLXDoorRemoteActivationInfoByHLX(int id)
		{
			return Select<HLXDoorRemoteActivationInfo>("HLXDoorRemoteActivations", "HLXId = @p0", id);
		}

		/// <summary>
		/// The links of a door.
		/// </summary>
		public HLXDoorRemoteActivationInfo[] GetHLXDoorRemoteActivationInfoLinkByDoor(int id)
		{
			return Select<HLXDoorRemoteActivationInfo>("HLXDoorRemoteActivations", "DoorId = @p0", id);
		}

		public HLXDoorRemoteActivationInfo GetHLXDoorRemoteActivationInfoLinkByID(int id)
		{
			return SelectById<HLXDoorRemoteActivationInfo>("HLXDoorRemoteActivations", id);
		}

		/// <summary>
		/// Stores a new link and returns it with its id.
		/// </summary>
		public HLXDoorRemoteActivationInfo InsertHLXDoorRemoteActivationInfo(HLXDoorRemoteActivationInfo info)
		{
			if (info.ID > 0 && GetHLXDoorRemoteActivationInfoLinkByID(info.ID) != null)
				info.ID = 0;
			Save("HLXDoorRemoteActivations", info, "HLXId", info.HLXId, "DoorId", info.DoorId);
			return info;
		}

		/// <summary>
		/// Stores new links in one transaction, giving them their ids.
		/// </summary>
		public void InsertHLXDoorRemoteActivationInfos(HLXDoorRemoteActivationInfo[] infos)
		{
			using (SqliteConnection con = Open())
			{
				InTransaction(con, () =>
				{
					int next = NextId(con, "HLXDoorRemoteActivations");
					foreach (HLXDoorRemoteActivationInfo info in infos)
					{
						info.ID = next++;
						Execute(con, "INSERT INTO HLXDoorRemoteActivations (ID, HLXId, DoorId, Data) VALUES (@p0, @p1, @p2, @p3)",
							info.ID, info.HLXId, info.DoorId, Serialize(info));
					}
				});
			}
		}

		public void UpdateHLXDoorRemoteActivationInfo(HLXDoorRemoteActivationInfo info)
		{
			if (GetHLXDoorRemoteActivationInfoLinkByID(info.ID) == null)
				throw new ArgumentException("No HLX door link " + info.ID);
			Save("HLXDoorRemoteActivations", info, "HLXId", info.HLXId, "DoorId", info.DoorId);
		}

		/// <summary>
		/// Deletes the links of a door.
		/// </summary>
		public void DeleteHLXDoorRemoteActivationInfoDoorId(int id)
		{
			Delete("HLXDoorRemoteActivations", "DoorId = @p0", id);
		}

		/// <summary>
		/// Deletes the links of an HLX panel.
		/// </summary>
		public void DeleteHLXDoorRemoteActivationInfoHLXId(int id)
		{
			Delete("HLXDoorRemoteActivations", "HLXId = @p0", id);
		}

		public void DeleteHLXDoorRemoteActivationInfoById(int id)
		{
			Delete("HLXDoorRemoteActivations", "ID = @p0", id);
		}
	}
}
