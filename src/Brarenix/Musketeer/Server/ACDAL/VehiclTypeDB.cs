/*
 * Declares the VehicleTypes entity table and gives free ids of it through FreeId; there are no
 * queries of vehicle types here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The vehicle types.
	/// </summary>
	public class VehiclTypeDB : BaseDB<VehiclTypeDB>
	{
		protected override string[] Schema
		{
			get { return new[] { EntityTable("VehicleTypes") }; }
		}

		public override int GetFreeID()
		{
			return FreeId("VehicleTypes");
		}
	}
}
