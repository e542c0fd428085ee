/*
 * Declares the WCF operations over LinkAlarmPCInfo records. Records are found by PC name string,
 * by link id, or by both, and deleted by record, link id or panel. Insert returns an int, and
 * update takes the whole record.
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
	public interface ILinkAlarmPC
	{
		[OperationContract]
		LinkAlarmPCInfo[] GetLinkAlarmPCbyPC(string name);

		[OperationContract]
		LinkAlarmPCInfo[] GetLinksAlarmPCByLinkId(int id);

		/// <summary>
		/// Combining the link id with a PC name narrows the result to one object instead of an
		/// array.
		/// </summary>
		[OperationContract]
		LinkAlarmPCInfo GetLinksAlarmPCByLinkIdAndPC(int id, string name);

		[OperationContract]
		void DeleteLinkAlarmPC(int alrm);

		[OperationContract]
		void DeleteLinkAlarmPCByLinkId(int id);

		[OperationContract]
		void DeleteLinkAlarmPCByPanel(int pnl);

		[OperationContract]
		int InsertLinkAlarmPC(LinkAlarmPCInfo info);

		[OperationContract]
		void UpdateLinkAlarmPC(LinkAlarmPCInfo info);
	}
}
