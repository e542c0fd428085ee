/*
 * WCF service contract for ReaderFormatRuleInfo records; unlike IReaderFormat it has no list-all
 * call, and rules are listed by their reader format id instead. Single rules are fetched, updated
 * and deleted by int id, and the insert returns an int to the caller.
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
	public interface IReaderFormatRules
	{
		[OperationContract]
		ReaderFormatRuleInfo[] GetReaderFormatRuleByReaderFormatId(int id);

		[OperationContract]
		ReaderFormatRuleInfo GetReaderFormatRuleByID(int ID);

		[OperationContract]
		int InsertReaderFormatRule(ReaderFormatRuleInfo ReaderFormatRule);

		[OperationContract]
		void UpdateReaderFormatRule(ReaderFormatRuleInfo ReaderFormatRule);

		[OperationContract]
		void DeleteReaderFormatRule(int idReaderFormatRule);
	}
}
