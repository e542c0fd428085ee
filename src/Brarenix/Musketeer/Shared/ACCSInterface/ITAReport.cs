/*
 * WCF service contract for report records: listed in full, filtered by a bExcept flag or by
 * eTAReportType, fetched by IdReport, and inserted with an int result, updated or deleted. All are
 * request-reply operations, so void calls still send service faults back to the caller.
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
	public interface ITAReport
	{
		[OperationContract]
		TAReportInfo[] GetTAReports();

		[OperationContract]
		TAReportInfo[] GetTAReportsAndExcept(bool bExcept);

		[OperationContract]
		TAReportInfo[] GetTAReportsByType(eTAReportType etypeRpt);

		[OperationContract]
		TAReportInfo GetTAReportById(int IdReport);

		[OperationContract]
		void DeleteTAReport(int IdReport);

		[OperationContract]
		int InsertTAReport(TAReportInfo info);

		[OperationContract]
		void UpdateTAReport(TAReportInfo info);
	}
}
