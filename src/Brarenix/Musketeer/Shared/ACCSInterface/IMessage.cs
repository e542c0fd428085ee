/*
 * Declares the WCF operations that add message entries and remove them. Entries are added either
 * as a MessageInfo or field by field, in paired local and English strings. It also declares an
 * operation that counts entries for a panel.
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
	public interface IMessage
	{
		[OperationContract]
		void DeleteMessage(bool hasdate, DateTime dt);

		[OperationContract]
		void InsertMessage(MessageInfo info);

		[OperationContract]
		void InsertMessageForm(string action, string actioneng, string entitiy, string entitiyeng, string desc, string desceng, int pnl, string op, int idop, string location, string details, string detailseng);

		/// <summary>
		/// A WCF contract cannot expose two operations under one name. So a call with only the
		/// action, entity, description and panel arguments is published as InsertMessageForm2.
		/// </summary>
		[OperationContract(Name = "InsertMessageForm2")]
		void InsertMessageForm(string action, string actioneng, string entitiy, string entitiyeng, string desc, string desceng, int pnl);

		[OperationContract]
		int GetMessagesCountSDCard(string tActionEng, int IdPanel);
	}
}
