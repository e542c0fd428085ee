/*
 * Declares the WCF operations that send requests, updates, commands and status to an HLX panel,
 * identified by id or by its AbstractHlxPanelInfo. It also declares operations that read and
 * insert HlxEventInfo records. The command operations return void but are request-reply, so each
 * caller blocks until the service replies.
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
	public interface IHlxEvent
	{
		[OperationContract]
		void SendRequest(int hlxid, eHlxActions[] actions);

		[OperationContract]
		void SendUpdate(AbstractHlxPanelInfo hlx, eHlxActions[] actions);

		[OperationContract]
		void StartSearchBaudrate(int hlxid);

		[OperationContract]
		void SendRemotePCActivation(int hlxid, eRemoteActivationType type, int zonenum, int partnumber);

		[OperationContract]
		void RestoreDefaultSettings(int hlxid, eHlxDefault defmode);

		[OperationContract]
		void StartReceiveEvents(int hlxid);

		/// <summary>
		/// Passes the firmware file as a string and bloclLen as a byte, so the value sent is
		/// limited to 0 through 255.
		/// </summary>
		[OperationContract]
		void StartFirmwareUpgrade(int hlxid, string firmwareFile, byte bloclLen);

		[OperationContract]
		void RequestSystemStatus(int hlxid);

		[OperationContract]
		void SendSystemStatus(int hlxid, TimeSpan ts);

		[OperationContract]
		HlxEventInfo[] GetHlxEvents();

		[OperationContract]
		HlxEventInfo GetHlxEvent(int id);

		[OperationContract]
		HlxEventInfo[] GetHlxEventsByDate(DateTime dtFrom, DateTime dtTo);

		[OperationContract]
		HlxEventInfo[] GetHlxEventsByPanel(int pnlid);

		/// <summary>
		/// Takes and returns arrays of HlxEventInfo, so several events travel in one call.
		/// </summary>
		[OperationContract]
		HlxEventInfo[] InsertHlxEvent(HlxEventInfo[] infos);
	}
}
