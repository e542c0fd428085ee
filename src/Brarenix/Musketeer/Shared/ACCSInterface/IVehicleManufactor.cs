/*
 * Declares the WCF service contract for vehicle manufacturer records. Names are listed as plain
 * strings, and a single record is fetched or deleted by its name. Every member is exposed as a
 * service operation.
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
	public interface IVehicleManufactor
	{
		/// <summary>
		/// Returns only the names; call GetManufactorByName to get a full record.
		/// </summary>
		[OperationContract]
		string[] GetManufactorsName();

		[OperationContract]
		VehicleManufactorInfo GetManufactorByName(string pName);

		[OperationContract]
		void InsertMaufactor(VehicleManufactorInfo pManufactor);

		[OperationContract]
		void DeleteManufactor(string pName);

		[OperationContract]
		void UpdateManufactor(VehicleManufactorInfo pManufactor);
	}
}
