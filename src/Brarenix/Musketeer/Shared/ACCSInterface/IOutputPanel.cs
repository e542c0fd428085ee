/*
 * Declares the WCF operations over output InOutPanelInfo records. Records can be queried by group,
 * by panel, by both or all together, and are deleted by outnum or by panel.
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
	public interface IOutputPanel
	{
		[OperationContract]
		InOutPanelInfo[] GetOutputPanel();

		[OperationContract]
		InOutPanelInfo[] GetOutputPanelByGroup(int grp);

		[OperationContract]
		InOutPanelInfo[] GetOutputPanelByGroupPanel(int pnl, int grp);

		[OperationContract]
		InOutPanelInfo[] GetOutputPanelByPanel(int pnl);

		[OperationContract]
		void DeleteOutputPanel(int outnum);

		[OperationContract]
		void DeleteOutputPanelByPanel(int pnl);

		[OperationContract]
		void InsertOutputPanel(InOutPanelInfo info);

		/// <summary>
		/// Takes one array to insert and one to delete, and sends both in a single request-reply
		/// call.
		/// </summary>
		[OperationContract]
		void ChangeOutputPanels(InOutPanelInfo[] insert, InOutPanelInfo[] delete);
	}
}
