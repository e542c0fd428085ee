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
			get { return new[] { EntityTable("VehicleAccessGroups") }; }
		}

		public override int GetFreeID()
		{
			return FreeId("VehicleAccessGroups");
		}
	}
}
