/*
 * Declares the WCF operations that clients call to read, add, change and delete access-area
 * records. Records travel as AccAreaInfo objects and are addressed by int ids. Reads return one
 * record, arrays filtered by parent, panel or car-parking use, or yes/no checks. Writes go through
 * the Insert, Update and Delete operations. Each method is a separate request/reply operation, and
 * nothing in the contract ties one call to another.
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
	public interface IAccessArea
	{
		[OperationContract]
		AccAreaInfo[] GetAccessArea();

		[OperationContract]
		AccAreaInfo[] GetCarParkingAccessAreas();

		[OperationContract]
		AccAreaInfo GetAccessAreaByID(int id);

		[OperationContract]
		AccAreaInfo[] GetAccessAreaByParentID(int id);

		/// <summary>
		/// Takes the same int id as GetAccessAreaByParentID and returns the same array type; only
		/// the name separates the two.
		/// </summary>
		[OperationContract]
		AccAreaInfo[] GetAccessAreaReqursiveByParentID(int id);

		[OperationContract]
		AccAreaInfo[] GetAvailableAccessAreasForCarParking();

		[OperationContract]
		bool GetAccessAreaCarParkingExist();

		[OperationContract]
		bool IsAccessAreaWithOldPanel(int areaid);

		[OperationContract]
		AccAreaInfo[] GetAccessAreaCarParkingByPanel(int IdPanel);

		[OperationContract]
		bool IsOccupiedByGlobalApOrCarParking(int id);

		/// <summary>
		/// One delete takes the whole AccAreaInfo and the next takes only an id, so a caller
		/// holding just the id can use the second.
		/// </summary>
		[OperationContract]
		void DeleteAccessAreaWithAccInfo(Brarenix.Musketeer.Shared.ACEntities.AccAreaInfo info);

		[OperationContract]
		void DeleteAccessArea(int id);

		[OperationContract]
		int InsertAccessArea(Brarenix.Musketeer.Shared.ACEntities.AccAreaInfo info);

		[OperationContract]
		void UpdateAccessArea(Brarenix.Musketeer.Shared.ACEntities.AccAreaInfo info);

		/// <summary>
		/// WCF needs a distinct operation name per method, so this overload is exposed as
		/// UpdateAccessArea2; changing either Name breaks clients built against the old one.
		/// </summary>
		[OperationContract(Name = "UpdateAccessArea2")]
		void UpdateAccessArea(Brarenix.Musketeer.Shared.ACEntities.AccAreaInfo info, bool noevents);

		/// <summary>
		/// The two counter updates take the full AccAreaInfo rather than a bare number.
		/// </summary>
		[OperationContract]
		void UpdateAccessAreaCounter(Brarenix.Musketeer.Shared.ACEntities.AccAreaInfo info);

		[OperationContract]
		void UpdateAccessAreaMaxCounter(Brarenix.Musketeer.Shared.ACEntities.AccAreaInfo info);
	}
}
