/*
 * Declares the WCF service contract for user status records, which can be fetched all at once, by
 * panel id or by user id. Every member is an OperationContract, so its arguments and results are
 * serialized across the channel.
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
	public interface IUserStatus
	{
		[OperationContract]
		UserStatusInfo[] GetUserStatus();

		[OperationContract]
		UserStatusInfo[] GetUserStatusByPanel(int pnlid);

		[OperationContract]
		UserStatusInfo[] GetUserStatusByUser(int empid);

		[OperationContract]
		void InsertUserStatus(UserStatusInfo des);

		[OperationContract]
		void UpdateUserStatus(UserStatusInfo des);

		/// <summary>
		/// Sends the whole array in one call, so a batch costs one round trip rather than one per
		/// record.
		/// </summary>
		[OperationContract]
		void UpdateUserStatuses(UserStatusInfo[] des);

		[OperationContract]
		void DeleteUserStatus(UserStatusInfo info);

		[OperationContract]
		void DeleteUserStatusByPanel(int pnlid);
	}
}
