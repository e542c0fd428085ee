using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The vehicles, known by their licence plates.
	/// </summary>
	public class VehicleDB : BaseDB<VehicleDB>
	{
		protected override string[] Schema
		{
			get { return new[] { EntityTable("Vehicles", "tPlateNumber TEXT NOT NULL", "IdVehicleType INTEGER NOT NULL") }; }
		}

		public override int GetFreeID()
		{
			return FreeId("Vehicles");
		}

		/// <summary>
		/// The second smallest id from 1 that no vehicle has.
		/// </summary>
		public int GetFreeIDSecond()
		{
			var ids = new HashSet<int>(GetVehicles().Select(v => v.ID));
			int found = 0;
			for (int id = 1; ; id++)
				if (!ids.Contains(id) && ++found == 2)
					return id;
		}

		public VehicleInfo[] GetVehicles()
		{
			return Select<VehicleInfo>("Vehicles");
		}

		public VehicleInfo GetVehicleById(int vehicle)
		{
			return SelectById<VehicleInfo>("Vehicles", vehicle);
		}

		/// <summary>
		/// The vehicle of a plate, null for none. Plates match without regard to case and spaces.
		/// </summary>
		public VehicleInfo GetVehicleByPlateNumber(string plate)
		{
			return Select<VehicleInfo>("Vehicles", "tPlateNumber = @p0", Plate(plate)).FirstOrDefault();
		}

		private static string Plate(string plate)
		{
			return (plate ?? string.Empty).Replace(" ", string.Empty).ToUpperInvariant();
		}

		public bool GetIfVehicleInType(int vehicleType)
		{
			return Scalar("SELECT 1 FROM Vehicles WHERE IdVehicleType = @p0 LIMIT 1", vehicleType) != null;
		}

		public VehicleInfo[] GetVehicleByType(int vehicleType)
		{
			return Select<VehicleInfo>("Vehicles", "IdVehicleType = @p0", vehicleType);
		}

		/// <summary>
		/// Stores a new vehicle; returns its id. A plate another vehicle has already is refused.
		/// </summary>
		public int InsertVehicle(VehicleInfo info)
		{
			if (GetVehicleByPlateNumber(info.tPlateNumber) != null)
				throw new ArgumentException("Plate " + info.tPlateNumber + " exists already");
			info.ID = 0;
			return Save("Vehicles", info, "tPlateNumber", Plate(info.tPlateNumber), "IdVehicleType", info.IdVehicleType);
		}

		public void UpdateVehicle(VehicleInfo info)
		{
			VehicleInfo same = GetVehicleByPlateNumber(info.tPlateNumber);
			if (same != null && same.ID != info.ID)
				throw new ArgumentException("Plate " + info.tPlateNumber + " exists already");
			Save("Vehicles", info, "tPlateNumber", Plate(info.tPlateNumber), "IdVehicleType", info.IdVehicleType);
		}

		public void DeleteVehicle(int id)
		{
			Delete("Vehicles", "ID = @p0", id);
		}
	}
}
