/*
 * WCF service contract for preview records tied to report ids. InsertPreview takes a TAReportInfo
 * with an EmployeeInfo array and returns an int, previews are read per report and user and deleted
 * per report, and their details are read by a long preview id.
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
	public interface ITAPreview
	{
		[OperationContract]
		TADetailsInfo[] GetDetailByPreview(long IdPreview);

		/// <summary>
		/// Returns a whole DataSet rather than typed info objects; both DataSet calls take the same
		/// report id.
		/// </summary>
		[OperationContract]
		DataSet GetTAPreviewDS(int IdReport);

		[OperationContract]
		DataSet GetTAPreviewAbsenceDS(int IdReport);

		[OperationContract]
		int InsertPreview(TAReportInfo reportInfo, EmployeeInfo[] empInfos);

		[OperationContract]
		void UpdatePreview(TAPreviewInfo Preview);

		[OperationContract]
		TAPreviewInfo[] GetPreviewByUser(int IdReport, int IdUser);

		[OperationContract]
		void DeletePreviewByReport(int IdReport);
	}
}
