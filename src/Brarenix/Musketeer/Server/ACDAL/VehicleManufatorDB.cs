/*
 * Keeps vehicle manufacturers in one table whose tName column holds each entity's tDesc, so every
 * lookup, insert check and delete goes by that name, with a null name stored and matched as the
 * empty string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The vehicle manufacturers, known by their names (tDesc).
	/// </summary>
	public class VehicleManufatorDB : BaseDB<VehicleManufatorDB>
	{
		protected override string[] Schema
		{
			get { return new[] { EntityTable("VehicleManufactors", "tName TEXT NOT NULL") }; }
		}

		public override int GetFreeID()
		{
			return FreeId("VehicleManufactors");
		}

		public string[] GetManufactorsName()
		{
			// The names come from the tDesc of each stored entity, not from the tName column,
			// sorted with the default string comparer.
			return Select<VehicleManufactorInfo>("VehicleManufactors").Select(m => m.tDesc).OrderBy(n => n).ToArray();
		}

		public VehicleManufactorInfo GetManufactorByName(string pName)
		{
			return Select<VehicleManufactorInfo>("VehicleManufactors", "tName = @p0", pName ?? string.Empty).FirstOrDefault();
		}

		/// <summary>
		/// Stores a new manufacturer; a name that exists already is refused.
		/// </summary>
		public void InsertMaufactor(VehicleManufactorInfo pManufactor)
		{
			if (GetManufactorByName(pManufactor.tDesc) != null)
				throw new ArgumentException("Manufacturer " + pManufactor.tDesc + " exists already");
			// With id 0, Save gives the next free id, as the other inserts here do.
			pManufactor.ID = 0;
			Save("VehicleManufactors", pManufactor, "tName", pManufactor.tDesc ?? string.Empty);
		}

		public void UpdateManufactor(VehicleManufactorInfo pManufactor)
		{
			// No name check here: the row is rewritten with whatever tDesc it carries as tName.
			Save("VehicleManufactors", pManufactor, "tName", pManufactor.tDesc ?? string.Empty);
		}

		public void DeleteManufactor(string pName)
		{
			// Every row with this name goes.
			Delete("VehicleManufactors", "tName = @p0", pName ?? string.Empty);
		}
	}
}
