/*
 * Declares the WCF operations for download records. Records can be queried by a string filter, by
 * command, by network or per panel. They can be inserted and deleted singly, per panel, per
 * network or by age. Further operations send one employee and log a download message.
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
	public interface IDownload
	{
		/// <summary>
		/// Declared as IEnumerable, so the sequence is fully enumerated when the reply is
		/// serialized.
		/// </summary>
		[OperationContract]
		IEnumerable<DownloadInfo> GetDownloads(string filter);

		/// <summary>
		/// Takes the same kind of filter string as GetDownloads and returns only a count.
		/// </summary>
		[OperationContract]
		int GetDownloadsNumber(string filter);

		[OperationContract]
		DownloadInfo[] GetDownloadsByCommand(int pnlid, AC215Commands command);

		[OperationContract]
		DownloadInfo[] GetDownloadsByNetwork(int net);

		/// <summary>
		/// If a C# caller omits count, the compiler passes 100.
		/// </summary>
		[OperationContract]
		DownloadInfo[] GetDownloadsPerPanelByCount(int idpan, int count = 100);

		[OperationContract]
		bool GetDownloadsExistsByNetwork(int IdNetwork);

		[OperationContract]
		void InsertDownload(DownloadInfo info);

		/// <summary>
		/// If a C# caller omits netid, the compiler passes -1.
		/// </summary>
		[OperationContract]
		void UpdateDownloadData(int netid = -1);

		[OperationContract]
		void DeleteDownload(int id);

		[OperationContract]
		void DeleteDownloadByPanel(int id);

		[OperationContract]
		void DeleteDownloadByNetwork(int id);

		/// <summary>
		/// Deletes by one DateTime cut-off.
		/// </summary>
		[OperationContract]
		void DeleteDownloadsOlderThanDate(DateTime dtDate);

		[OperationContract]
		void DownloadUser(EmployeeInfo info);

		/// <summary>
		/// Takes the fields one by one, a bool, three strings and a panel id, rather than a
		/// DownloadInfo.
		/// </summary>
		[OperationContract]
		void InsertMessageDownload(bool success, string act, string acteng, string desc, int pnlid);
	}
}
