/*
 * WCF service contract through which clients read panel records, change them, and send panel-level
 * commands such as searching, downloading, firmware updating, testing and manual operations. Every
 * member is a request-reply operation, so even void calls like StartFindPanel or DownloadPanel
 * make the caller wait for the service's reply and let service faults reach it. UpdateEventNum and
 * UpdatePanel are overloaded, and each extra overload carries its own wire name, because WCF needs
 * operation names to be unique within a contract.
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
	public interface IPanels
	{
		[OperationContract]
		EmployeeInfo GetUserByPanel(int usr, int pnl);

		[OperationContract]
		void StartFindPanel(NetworkInfo info);

		[OperationContract]
		void StopFindPanel(NetworkInfo info);

		[OperationContract]
		BasePanelInfo[] GetFreeAccGrpPanels(int net, int grp);

		[OperationContract]
		int GetFreeHardware(int net);

		[OperationContract]
		int GetFreeHardwareSecond(int net);

		[OperationContract]
		BasePanelInfo GetPanelByHardware(int net, int grp);

		[OperationContract]
		BasePanelInfo GetPanelsById(int id);

		/// <summary>
		/// The ids arrive as IEnumerable&lt;int&gt;; the serializer enumerates the sequence on the
		/// client side when it builds the message, so a lazy query runs at call time.
		/// </summary>
		[OperationContract]
		BasePanelInfo[] GetPanelsByIds(IEnumerable<int> idPanel);

		[OperationContract]
		BasePanelInfo[] GetPanelsWithUserCounter();

		[OperationContract]
		BasePanelInfo[] GetPanelsWithUserCounterByAccessID(int id);

		[OperationContract]
		bool GetIfPanelsWithUserCounter(int id);

		[OperationContract]
		BasePanelInfo[] GetPanels();

		[OperationContract]
		bool IfPanelsExist();

		[OperationContract]
		BasePanelInfo[] GetPanelsByNet(int net);

		[OperationContract]
		BasePanelInfo[] GetFullPanelsByNet(int net);

		[OperationContract]
		BasePanelInfo GetFullPanel(int id);

		[OperationContract]
		int GetPanelsNumByNet(int net);

		[OperationContract]
		BasePanelInfo[] GetPanelsEnabledByNet(int idnet, bool enbl);

		[OperationContract]
		int GetEnabledPanelCountByNet(int idnet);

		[OperationContract]
		bool HasPanels();

		[OperationContract]
		void UpdateEventNum(int pnlid, int evntnum, int fullupload);

		/// <summary>
		/// Named UpdateEventNum2 on the wire so it does not clash with the three-argument overload
		/// above; WCF rejects a contract whose operations share a name, and clients built against
		/// this name break if it changes.
		/// </summary>
		[OperationContract(Name = "UpdateEventNum2")]
		void UpdateEventNum(int pnlid, int fullupload);

		[OperationContract]
		void UpdatePanelClock(int pnlid, DateTime dtPanelClock);

		/// <summary>
		/// The Dictionary&lt;int, int&gt; is carried as a collection of key/value pairs, so a whole
		/// batch goes in a single call.
		/// </summary>
		[OperationContract]
		void MassUpdateEventNum(Dictionary<int, int> dct);

		[OperationContract]
		void UpdatePanelStatus(BasePanelInfo info);

		[OperationContract]
		void DeletePanel(BasePanelInfo info);

		[OperationContract]
		void DownloadPanel(BasePanelInfo info);

		[OperationContract]
		BasePanelInfo InsertBoardToPanel(BasePanelInfo panel);

		/// <summary>
		/// Sends the panel together with the interlock and antip flag arrays and the filter array
		/// in one message and returns a BasePanelInfo; UpdatePanel takes the same four arguments
		/// but returns nothing.
		/// </summary>
		[OperationContract]
		BasePanelInfo InsertPanel(BasePanelInfo info, bool[] interlock, bool[] antip, PanelFilterInfo[] filters);

		[OperationContract]
		bool ManualOperaionPanel(int pnlid, ManualOperaionInfo op);

		[OperationContract]
		void UpdatePanel(BasePanelInfo info, bool[] interlock, bool[] antip, PanelFilterInfo[] filters);

		/// <summary>
		/// UpdatePanel2 here and UpdatePanel3 below are the wire names of the other overloads;
		/// proxies call them by these names, so renaming them is a breaking contract change.
		/// </summary>
		[OperationContract(Name = "UpdatePanel2")]
		void UpdatePanel(BasePanelInfo info, bool noevent, bool critical);

		[OperationContract]
		void PanelsDisabled(bool bHandling);

		[OperationContract]
		void PanelDisabledByID(int id);

		/// <summary>
		/// The panel type is written fully qualified, but it is the same BasePanelInfo that the
		/// using directives import.
		/// </summary>
		[OperationContract]
		void FirmwareUpdatePanel(Brarenix.Musketeer.Shared.ACEntities.BasePanelInfo pnl, string frm, int[] extIds, string frmVer);

		[OperationContract(Name = "UpdatePanel3")]
		void UpdatePanel(BasePanelInfo info);

		[OperationContract]
		InOutInfo[] GetInputsByPanel(int pnlid);

		/// <summary>
		/// Takes the panel array and a single TimeSpan named diffWithServer; the signature carries
		/// no separate offset per panel.
		/// </summary>
		[OperationContract]
		void UpdatePanelsTimeDate(BasePanelInfo[] panels, TimeSpan diffWithServer);

		[OperationContract]
		void RequestPanelsTimeDate(BasePanelInfo[] panels);

		[OperationContract]
		void RequestUsersStatus(BasePanelInfo[] panels, int userId);

		[OperationContract]
		void MassManualOperaionPanels(ManualOperaionInfo[] operations);

		[OperationContract]
		void TestPanel(BasePanelInfo info);

		[OperationContract]
		void SearchExtensionManual(BasePanelInfo info);
	}
}
