/*
 * Declares the WCF operations for listing, looking up, creating, changing and deleting input-group
 * GroupInfo records. Insert returns an int to the caller.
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
	public interface IInputGroup
	{
		[OperationContract]
		GroupInfo[] GetInputGroups();

		[OperationContract]
		GroupInfo GetInputGroupsByID(int id);

		[OperationContract]
		GroupInfo[] GetInputGroupsByPanel(int pnl);

		/// <summary>
		/// Deletes by int id, whereas the output-group delete takes the whole GroupInfo.
		/// </summary>
		[OperationContract]
		void DeleteInputGroup(int id);

		[OperationContract]
		int InsertInputGroup(GroupInfo info);

		[OperationContract]
		void UpdateInputGroup(GroupInfo info);
	}
}
