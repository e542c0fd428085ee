/*
 * Declares the WCF operations over input InOutPanelInfo records. Records can be queried by group,
 * by panel, by both or all together, and are inserted singly or deleted per panel.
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
	public interface IInputPanel
	{
		[OperationContract]
		InOutPanelInfo[] GetInputPanel();

		[OperationContract]
		InOutPanelInfo[] GetInputPanelByGroup(Int32 grp);

		[OperationContract]
		InOutPanelInfo[] GetInputPanelByGroupPanel(Int32 pnl, Int32 grp);

		[OperationContract]
		InOutPanelInfo[] GetInputPanelByPanel(Int32 pnl);

		[OperationContract]
		void DeleteInputPanelByPanel(Int32 pnl);

		[OperationContract]
		void InsertInputPanel(InOutPanelInfo info);

		/// <summary>
		/// Carries the records to insert and the records to delete as two arrays, so a client sends
		/// both sets in a single round trip.
		/// </summary>
		[OperationContract]
		void ChangeInputPanels(InOutPanelInfo[] insert, InOutPanelInfo[] delete);
	}
}
