using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The access groups of vehicles.
	/// </summary>
	public class VehicleAccessGroupDB : BaseDB<VehicleAccessGroupDB>
	{
		protected override string[] Schema
		{
			get { return new[] { EntityTable("VehicleAccessGroups"), EntityTable("VehicleAccessGrpCameraTZ", "IdAccessGroup INTEGER NOT NULL") }; }
		}

		public override int GetFreeID()
		{
			return FreeId("VehicleAccessGroups");
		}

		/// <summary>
		/// The cameras and time zones of a vehicle access group, by id.
		/// </summary>
		public VehicleAccessGrpCameraTZInfo[] GetCameraTZByAcc(int idAccessGroup)
		{
			return Select<VehicleAccessGrpCameraTZInfo>("VehicleAccessGrpCameraTZ", "IdAccessGroup = @p0", idAccessGroup);
		}
	}
}
