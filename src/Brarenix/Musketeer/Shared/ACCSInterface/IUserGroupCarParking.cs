/*
 * WCF service contract for UserGroupCarParkingInfo records, read in full, by id, by access area id
 * or as a count, and deleted by id or by access area. GetUsersByCarParking returns only a bool for
 * an IdAccessArea, and insert returns an int.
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
	public interface IUserGroupCarParking
	{
		[OperationContract]
		UserGroupCarParkingInfo[] GetUserGroupCarParking();

		[OperationContract]
		bool GetUsersByCarParking(int IdAccessArea);

		[OperationContract]
		UserGroupCarParkingInfo GetUserGroupCarParkingById(int IdGrp);

		[OperationContract]
		UserGroupCarParkingInfo[] GetUserGroupCarParkingByAccAreaId(int IdGrp);

		[OperationContract]
		int GetUserGroupCarParkingNum();

		[OperationContract]
		void DeleteUserGroupCarParkingById(int grpinfoID);

		[OperationContract]
		void DeleteUserGroupCarParkingByAccArea(int accID);

		[OperationContract]
		int InsertUserGroupCarParking(UserGroupCarParkingInfo grp);

		[OperationContract]
		void UpdateUserGroupCarParking(UserGroupCarParkingInfo grp);

		/// <summary>
		/// The three update calls take the same UserGroupCarParkingInfo, so the operation the
		/// caller chooses is the only thing that tells them apart.
		/// </summary>
		[OperationContract]
		void UpdateUserGroupCarParkingMaxCounter(UserGroupCarParkingInfo grp);

		[OperationContract]
		void UpdateUserGroupCarParkingCounter(UserGroupCarParkingInfo grp);
	}
}
