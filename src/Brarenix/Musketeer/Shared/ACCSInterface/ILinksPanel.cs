/*
 * Declares the WCF operations for listing, looking up, inserting, updating and deleting
 * LinksPanelInfo records. It also declares one lookup driven by an EventPanelInfo.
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
	public interface ILinksPanel
	{
		/// <summary>
		/// Takes a whole EventPanelInfo rather than an id, and returns a single LinksPanelInfo.
		/// </summary>
		[OperationContract]
		LinksPanelInfo GetLinkPanelByAlarmEvent(EventPanelInfo info);

		[OperationContract]
		LinksPanelInfo[] GetLinksPanel();

		[OperationContract]
		LinksPanelInfo GetLinksPanelById(int id);

		[OperationContract]
		int InsertLinksPanel(LinksPanelInfo info);

		[OperationContract]
		void UpdateLinksPanel(LinksPanelInfo info);

		[OperationContract]
		void DeleteLinksPanel(int id);
	}
}
