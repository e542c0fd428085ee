/*
 * Declares assorted WCF operations that fit no single record type. Some are checks on dates, PIN
 * ranges, ports and anti-passback. Others export photos or visitors, start full uploads from a
 * date or index, and read or write ini settings as string pairs. The rest cover license, server
 * time, counter reset, debug commands, firmware files and free-id queries.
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
	public interface IGeneralCComm
	{
		[OperationContract]
		bool IsValidDate(int date);

		[OperationContract]
		bool ExportPhotos();

		[OperationContract]
		void ExportVisitors(string path);

		[OperationContract]
		bool PinCodeRangeExist(long from, long to);

		/// <summary>
		/// Takes a reader id and a user id and returns an IEnumerable, enumerated in full when the
		/// reply is serialized.
		/// </summary>
		[OperationContract]
		IEnumerable<GlobalAntipUserSlotInfo> CheckGlobalAnitpassback(int idrdr, int idusr);

		[OperationContract]
		int GetFreeIDSecond();

		[OperationContract]
		string GetDesc(int id);

		/// <summary>
		/// There are three upload starts: from the beginning, from a DateTime, or from an int
		/// index.
		/// </summary>
		[OperationContract]
		void StartFullUpload(BasePanelInfo pnl);

		[OperationContract]
		void StartFullUploadFromDate(BasePanelInfo pnl, DateTime from);

		[OperationContract]
		void StartFullUploadFromIndex(BasePanelInfo pnl, int from);

		/// <summary>
		/// Returns a jagged array of BaseEntityInfo arrays for one int key and the vis flag.
		/// </summary>
		[OperationContract]
		BaseEntityInfo[][] GetArrays(int key, bool vis);

		[OperationContract]
		Dictionary<string, string> GetIniSettings();

		/// <summary>
		/// Sends the whole Dictionary of strings and the optionsonly flag, and returns a bool.
		/// </summary>
		[OperationContract]
		bool SetIniSettings(Dictionary<string, string> dct, bool optionsonly);

		[OperationContract]
		int CanAddDahuaServers();

		[OperationContract]
		IntellilockInfo GetLicenseInfo();

		[OperationContract]
		DateTime GetServerTime();

		[OperationContract]
		void DoResetCounter(BaseEntityInfo info);

		/// <summary>
		/// The param is typed object, so what is sent depends on cmd.
		/// </summary>
		[OperationContract]
		void DoDebugCommand(eDebugCommand cmd, object param);

		[OperationContract]
		bool IsPortFree(int id, int port);

		[OperationContract]
		string[] GetFirmwareFiles(string fwFile);

		/// <summary>
		/// Picks the id kind with the LastInterfaces enum, while GetFreeIDSecond takes nothing.
		/// </summary>
		[OperationContract]
		int GetFreeID(LastInterfaces lastInterfaceEnum);
	}
}
