/*
 * Declares the WCF operations for doors. Doors can be fetched by id, by slot or output on a panel,
 * or listed all, available, per operator, per panel or per network. Doors can be inserted, updated
 * or deleted, singly or per panel. Status and interlock each have their own update operation.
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
	public interface IDoors
	{
		[OperationContract]
		DoorInfo GetDoorById(int id);

		/// <summary>
		/// The door number is a byte here, while UpdateDoorInterlock takes it as an int.
		/// </summary>
		[OperationContract]
		DoorInfo GetDoorBySlot(byte doornum, int pnlid);

		/// <summary>
		/// Needs both the byte output id and the panel id to select one door.
		/// </summary>
		[OperationContract]
		DoorInfo GetDoorByOutputId(byte idout, int pnlid);

		[OperationContract]
		DoorInfo[] GetDoors();

		[OperationContract]
		DoorInfo[] GetDoorAvailable();

		[OperationContract]
		DoorInfo[] GetDoorAvailableByOperator(int operID);

		/// <summary>
		/// Same operator id and result type as GetDoorAvailableByOperator; only the name separates
		/// them.
		/// </summary>
		[OperationContract]
		DoorInfo[] GetDoorAvailableByOperatorRenewed(int operID);

		[OperationContract]
		DoorInfo[] GetDoorsFirstPersonByPanel(int pnlid);

		[OperationContract]
		DoorInfo[] GetDoorsByPanel(int pnlid);

		[OperationContract]
		DoorInfo[] GetDoorsByNetwork(int idnet);

		/// <summary>
		/// A separate operation from UpdateDoor; both take a full DoorInfo.
		/// </summary>
		[OperationContract]
		void UpdateDoorStatus(DoorInfo info);

		[OperationContract]
		void DeleteDoor(int door);

		/// <summary>
		/// Removes doors by panel id, while DeleteDoor takes a single door id.
		/// </summary>
		[OperationContract]
		void DeleteDoorByPanel(int pnl);

		[OperationContract]
		int InsertDoor(DoorInfo info);

		[OperationContract]
		void UpdateDoor(DoorInfo info);

		/// <summary>
		/// Takes the door number, panel id and flag separately rather than a DoorInfo.
		/// </summary>
		[OperationContract]
		void UpdateDoorInterlock(int wDoorNumber, int IdPanel, bool bInterlock);
	}
}
