/*
 * Declares the WCF operations for panel events. Events can be read by id, by date window with a
 * row limit, or by user, and inserted singly or in bulk. One lookup takes and returns a location,
 * and others delete events or read the last event date and system messages.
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
	public interface IEvent
	{
		/// <summary>
		/// The hasdate flag is sent with dt; the contract alone does not show how dt is used when
		/// hasdate is false.
		/// </summary>
		[OperationContract]
		void DeleteEvent(bool hasdate, DateTime dt);

		[OperationContract]
		EventPanelInfo GetEvent(int id);

		/// <summary>
		/// Each date-window query defaults limit to 5000 when a C# caller omits it.
		/// </summary>
		[OperationContract]
		EventPanelInfo[] GetEventsAccess(DateTime from, DateTime to, int limit = 5000);

		[OperationContract]
		EventPanelInfo[] GetEventsArchive(DateTime from, DateTime to, int limit = 5000);

		[OperationContract]
		EventPanelInfo[] GetEventsAlarms(DateTime from, DateTime to, int limit = 5000);

		[OperationContract]
		EventPanelInfo[] GetEventsAccessByUserID(int IdEmpNum, int limit = 5000);

		[OperationContract]
		EventPanelInfo[] GetEventsAll(DateTime from, DateTime to, int limit = 5000);

		/// <summary>
		/// Because evnt_pnl is ref, WCF sends it with the request and writes the service's final
		/// value back to the caller's variable from the reply.
		/// </summary>
		[OperationContract]
		BaseEntityInfo EventLocation(byte evnts, BaseEntityInfo pnl, ref EventPanelInfo evnt_pnl);

		[OperationContract]
		DateTime GetDateOfLastEvent(int pnlid);

		/// <summary>
		/// Returns an EventPanelInfo, while MassInsertEvent returns nothing.
		/// </summary>
		[OperationContract]
		EventPanelInfo InsertEvent(EventPanelInfo info);

		[OperationContract]
		void MassInsertEvent(EventPanelInfo[] evnts);

		[OperationContract]
		MessageInfo[] GetSystemEventsByDate(DateTime from, DateTime to);

		/// <summary>
		/// Takes the event, employee and card as three separate objects in one call.
		/// </summary>
		[OperationContract]
		void TKInsertEvent(EventPanelInfo info, EmployeeInfo emp, CardInfo card);
	}
}
