/*
 * Declares the WCF operations for door warning records. Records are keyed by their own id, by a
 * door id, or by a door id plus a PC name. They can be listed, fetched, inserted, updated and
 * deleted singly or per door.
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
	public interface IDoorWarning
	{
		[OperationContract]
		DoorWarningInfo[] GetDoorWarning();

		[OperationContract]
		DoorWarningInfo GetDoorWarningById(int id);

		/// <summary>
		/// The parameter is named camid but is passed as the door key.
		/// </summary>
		[OperationContract]
		DoorWarningInfo[] GetDoorWarningByDoor(int camid);

		[OperationContract]
		DoorWarningInfo GetDoorWarningByDoorAndPC(int camid, string pcname);

		/// <summary>
		/// Removes by door, while DeleteDoorWarning removes one record by id.
		/// </summary>
		[OperationContract]
		void DeleteDoorWarningByDoor(int doorid);

		[OperationContract]
		void DeleteDoorWarning(int camopid);

		[OperationContract]
		void UpdateDoorWarning(DoorWarningInfo info);

		/// <summary>
		/// Returns an int, while the update returns void.
		/// </summary>
		[OperationContract]
		int InsertDoorWarning(DoorWarningInfo info);
	}
}
