/*
 * WCF service contract for schedule records and for the breaks and payments tied to a schedule id.
 * Breaks and payments are read singly by schedule plus level, or as arrays per schedule. Schedules
 * themselves are listed in full or through GetScheduleWork, fetched, inserted with an int result,
 * updated and deleted.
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
	public interface ITASchedule
	{
		/// <summary>
		/// The level here is a raw byte, whereas GetPaymentBySchedule takes eTAHourLevel, so a
		/// caller holding an eTAHourLevel needs an explicit cast.
		/// </summary>
		[OperationContract]
		TABreakInfo GetBreakBySchedule(int IdSchedule, byte eLevel);

		[OperationContract]
		TABreakInfo[] GetBreaksBySchedule(int IdSchedule);

		[OperationContract]
		TAPaymentInfo GetPaymentBySchedule(int IdSchedule, eTAHourLevel eLevel);

		[OperationContract]
		TAPaymentInfo[] GetPaymentsBySchedule(int IdSchedule);

		[OperationContract]
		TAScheduleInfo[] GetSchedule();

		[OperationContract]
		TAScheduleInfo[] GetScheduleWork();

		[OperationContract]
		TAScheduleInfo GetScheduleById(int IdSchedule);

		[OperationContract]
		void DeleteSchedule(int info);

		[OperationContract]
		int InsertSchedule(TAScheduleInfo info);

		[OperationContract]
		void UpdateSchedule(TAScheduleInfo info);
	}
}
