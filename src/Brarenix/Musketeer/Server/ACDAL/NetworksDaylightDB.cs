using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The daylight-saving settings of the networks, each kept under its network's id.
	/// </summary>
	public class NetworksDaylightDB : BaseDB<NetworksDaylightDB>
	{
		protected override string[] Schema
		{
			get { return new[] { EntityTable("NetworksDaylight") }; }
		}

		public NetworksDaylightInfo[] GetNetworksDaylights()
		{
			return Select<NetworksDaylightInfo>("NetworksDaylight");
		}

		public NetworksDaylightInfo GetNetworksDaylightById(int id)
		{
			return SelectById<NetworksDaylightInfo>("NetworksDaylight", id);
		}

		/// <summary>
		/// Stores the settings of a network (ID: the network's id; 0 gives the next free id) and
		/// returns them.
		/// </summary>
		public NetworksDaylightInfo InsertNetworksDaylight(NetworksDaylightInfo info)
		{
			if (info.ID > 0 && GetNetworksDaylightById(info.ID) != null)
				throw new ArgumentException("Daylight settings " + info.ID + " exist already");
			Save("NetworksDaylight", info);
			return info;
		}

		public void UpdateNetworksDaylight(NetworksDaylightInfo info)
		{
			if (info.ID <= 0)
				throw new ArgumentException("Daylight settings without an id");
			Save("NetworksDaylight", info);
		}

		public void DeleteNetworksDaylight(int id)
		{
			Delete("NetworksDaylight", "ID = @p0", id);
		}
	}
}
