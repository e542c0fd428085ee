/*
 * WCF service contract for panel filter records: read all at once, by panel or by filter id, and
 * inserted, updated or deleted one at a time or per panel. Keys differ in width, since
 * DeleteFilter takes a long while GetFilterByID takes an int.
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
	public interface IPanelFilter
	{
		[OperationContract]
		void UpdateFilter(PanelFilterInfo panelFilter);

		[OperationContract]
		void DeleteFilter(long AutoNum);

		[OperationContract]
		void DeleteFilterByPanel(int IdPanel);

		[OperationContract]
		PanelFilterInfo[] GetPanelsFilter();

		[OperationContract]
		PanelFilterInfo[] GetFilterByIdPanel(int IdPanel);

		[OperationContract]
		int InsertFilter(PanelFilterInfo PanelFilter);

		/// <summary>
		/// Sends the whole array and the panel id in one message and gets back an array of
		/// PanelFilterInfo, so a batch costs one round trip rather than one InsertFilter call per
		/// item.
		/// </summary>
		[OperationContract]
		PanelFilterInfo[] InsertFilterArray(PanelFilterInfo[] PanelFilter, int panelID);

		[OperationContract]
		PanelFilterInfo GetFilterByID(int IdFilter);
	}
}
