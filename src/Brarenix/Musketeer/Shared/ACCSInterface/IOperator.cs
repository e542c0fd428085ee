/*
 * Declares the WCF operations over OperatorInfo records and LogonServerInfo entries. These include
 * a lookup that takes a password string with an int id and returns an OperatorInfo.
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
	public interface IOperator
	{
		[OperationContract]
		int InsertLogonServer(LogonServerInfo info);

		[OperationContract]
		void UpdateLogonServer(LogonServerInfo info);

		/// <summary>
		/// The password string is sent to the service as an operation argument. The outcome comes
		/// back as an OperatorInfo rather than a bool.
		/// </summary>
		[OperationContract]
		OperatorInfo CheckPassword(string pass, int id);

		[OperationContract]
		OperatorInfo GetOperatorById(int id);

		[OperationContract]
		OperatorInfo[] GetOperators();

		[OperationContract]
		void DeleteOperator(int id);

		[OperationContract]
		int InsertOperator(OperatorInfo info);

		[OperationContract]
		void UpdateOperator(OperatorInfo info, bool pass);
	}
}
