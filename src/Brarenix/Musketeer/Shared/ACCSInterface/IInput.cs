/*
 * Declares the WCF operations over input records held as InOutInfo. These cover lookups by id,
 * group, type list or door, status and field updates, inserts, and deletes. Single inputs are
 * addressed either by a record id or by an input number together with a panel id.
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
	public interface IInput
	{
		/// <summary>
		/// Takes a long id, while the other lookups here take int.
		/// </summary>
		[OperationContract]
		InOutInfo GetInputById(long id);

		[OperationContract]
		string GetInputDescById(int inputnum, int pnlid);

		[OperationContract]
		InOutInfo[] GetInputs();

		[OperationContract]
		int[] GetInput425MonitorByPanel(int idPanel);

		[OperationContract]
		InOutInfo[] GetInputsByGroup(int grp);

		/// <summary>
		/// Filters by an array of eInOutType values together with a panel id, so several types are
		/// matched in one call.
		/// </summary>
		[OperationContract]
		InOutInfo[] GetInputsByType(eInOutType[] types, int pnl);

		[OperationContract]
		int GetDoorID(int id);

		[OperationContract]
		InOutInfo GetInputByDoorId(int doorid);

		[OperationContract]
		void UpdateInputStatus(InOutInfo inout);

		[OperationContract]
		void DeleteInput(int inp, int pnl);

		[OperationContract]
		void DeleteInputByPanel(int pnl);

		[OperationContract]
		void InsertInput(InOutInfo info);

		[OperationContract]
		void UpdateInput(InOutInfo info);

		[OperationContract]
		InOutPanelInfo[] GetInputForCommand(int temp, int pnl, int record);
	}
}
