/*
 * Declares the WCF operations over output records held as InOutInfo. These cover lookups by id,
 * group, panel or type list, status and field updates, inserts, and deletes. Outputs are addressed
 * by a record id or by an output number together with a panel id.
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
	public interface IOutput
	{
		/// <summary>
		/// Returns InOutPanelInfo records from three int arguments, in the same shape as
		/// GetInputForCommand in the input contract.
		/// </summary>
		[OperationContract]
		InOutPanelInfo[] GetOutputForCommand(int tmp, int pnl, int record);

		/// <summary>
		/// Takes a long id, while the other operations here take int.
		/// </summary>
		[OperationContract]
		InOutInfo GetOutputById(long id);

		[OperationContract]
		string GetOutputDescById(int outputnum, int pnlid);

		[OperationContract]
		InOutInfo[] GetOutputs();

		[OperationContract]
		InOutInfo[] GetOutputsByGroup(int grp);

		[OperationContract]
		InOutInfo[] GetOutputsByPanel(int pnlid);

		[OperationContract]
		InOutInfo[] GetOutputsByType(eInOutType[] types, int pnlid);

		[OperationContract]
		void UpdateOutputStatus(InOutInfo info);

		[OperationContract]
		void DeleteOutput(int output, int pnl);

		[OperationContract]
		void DeleteOutputByPanel(int pnl);

		[OperationContract]
		void InsertOutput(InOutInfo info);

		[OperationContract]
		void UpdateOutput(InOutInfo info);
	}
}
