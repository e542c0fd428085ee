/*
 * Declares the WCF service contract for vehicle records: lookups by id, by plate number or by
 * type, plus insert, update and delete. Every member is an OperationContract, so its results reach
 * the client as serialized copies.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.ServiceModel;
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Server.Licensing;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;

namespace Brarenix.Musketeer.Shared.ACCSInterface
{
	/// <summary>
	/// A client contract of the server's database facade; ServerDatabase implements it.
	/// </summary>
	[ServiceContract]
	public interface IVehicle
	{
		[OperationContract]
		VehicleInfo[] GetVehicles();

		[OperationContract]
		VehicleInfo GetVehicleById(int vehicle);

		[OperationContract]
		VehicleInfo GetVehicleByPlateNumber(string plate);

		[OperationContract]
		bool GetIfVehicleInType(int vehicleType);

		[OperationContract]
		VehicleInfo[] GetVehicleByType(int vehicleType);

		/// <summary>
		/// The returned int is the only data this call sends back, because the argument crosses the
		/// channel serialized.
		/// </summary>
		[OperationContract]
		int InsertVehicle(VehicleInfo info);

		[OperationContract]
		void UpdateVehicle(VehicleInfo info);

		[OperationContract]
		void DeleteVehicle(int id);
	}
}
