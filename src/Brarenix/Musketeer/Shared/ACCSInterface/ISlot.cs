/*
 * WCF service contract mapping cards and users to slots in both directions, slot to id and id to
 * slot, each lookup scoped by a panel id. Inserts and updates return a bool to the caller, while
 * deletes return nothing. UpdateAllSlots comes in two forms, with and without a panel id.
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
	public interface ISlot
	{
		[OperationContract]
		int GetCardIdBySlot(int slot, int pnlid);

		[OperationContract]
		int GetSlotCardById(int card, int pnlid);

		[OperationContract]
		SlotInfo[] GetSlotCards();

		[OperationContract]
		int GetSlotUserById(int usr, int pnl);

		[OperationContract]
		SlotInfo[] GetSlotUsers();

		[OperationContract]
		int GetUserIdBySlot(int usrslot, int pnlid);

		[OperationContract]
		void DeleteSlotCard(SlotInfo info);

		[OperationContract]
		void DeleteSlotUser(SlotInfo info);

		[OperationContract]
		bool InsertSlotCard(SlotInfo info);

		[OperationContract]
		bool InsertSlotUser(SlotInfo info);

		[OperationContract]
		bool UpdateSlotCard(SlotInfo info);

		[OperationContract]
		bool UpdateSlotUser(SlotInfo info);

		[OperationContract]
		void UpdateAllSlots();

		/// <summary>
		/// Exposed as UpdateAllSlots2 because WCF operation names must be unique within a contract;
		/// clients reach this overload by that name.
		/// </summary>
		[OperationContract(Name = "UpdateAllSlots2")]
		void UpdateAllSlots(int IdPanel);
	}
}
