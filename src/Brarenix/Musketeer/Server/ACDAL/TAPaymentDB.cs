using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The payment rates of the time-attendance schedules, one per schedule and hour level.
	/// </summary>
	public class TAPaymentDB : BaseDB<TAPaymentDB>
	{
		protected override string[] Schema
		{
			get { return new[] { EntityTable("TAPayments", "IdSchedule INTEGER NOT NULL", "eLevel INTEGER NOT NULL") }; }
		}

		public override int GetFreeID()
		{
			return FreeId("TAPayments");
		}

		public TAPaymentInfo[] GetPayments()
		{
			return Select<TAPaymentInfo>("TAPayments");
		}

		public TAPaymentInfo GetPaymentById(int IdPayment)
		{
			return SelectById<TAPaymentInfo>("TAPayments", IdPayment);
		}

		/// <summary>
		/// The rate of a schedule for one hour level, or null.
		/// </summary>
		public TAPaymentInfo GetPaymentBySchedule(int IdSchedule, eTAHourLevel eLevel)
		{
			return Select<TAPaymentInfo>("TAPayments", "IdSchedule = @p0 AND eLevel = @p1", IdSchedule, (int)eLevel).FirstOrDefault();
		}

		/// <summary>
		/// The rates of a schedule, by hour level.
		/// </summary>
		public TAPaymentInfo[] GetPaymentsBySchedule(int IdSchedule)
		{
			return Select<TAPaymentInfo>("TAPayments", "IdSchedule = @p0", IdSchedule).OrderBy(p => p.eLevel).ToArray();
		}

		/// <summary>
		/// Stores a new rate and returns its id. A schedule has one rate per hour level: a second
		/// one for the same level is refused.
		/// </summary>
		public int InsertPayment(TAPaymentInfo info)
		{
			if (GetPaymentBySchedule(info.IdSchedule, info.eLevel) != null)
				throw new ArgumentException("Schedule " + info.IdSchedule + " has a rate for " + info.eLevel + " already");
			if (info.ID > 0 && GetPaymentById(info.ID) != null)
				info.ID = 0;
			return Save("TAPayments", info, "IdSchedule", info.IdSchedule, "eLevel", (int)info.eLevel);
		}

		public void UpdatePayment(TAPaymentInfo info)
		{
			if (GetPaymentById(info.ID) == null)
				throw new ArgumentException("No payment " + info.ID);
			TAPaymentInfo same = GetPaymentBySchedule(info.IdSchedule, info.eLevel);
			if (same != null && same.ID != info.ID)
				throw new ArgumentException("Schedule " + info.IdSchedule + " has a rate for " + info.eLevel + " already");
			Save("TAPayments", info, "IdSchedule", info.IdSchedule, "eLevel", (int)info.eLevel);
		}

		public void DeletePayment(int IdPayment)
		{
			Delete("TAPayments", "ID = @p0", IdPayment);
		}

		/// <summary>
		/// Deletes the rates of a schedule.
		/// </summary>
		internal void DeletePaymentsBySchedule(int IdSchedule)
		{
			Delete("TAPayments", "IdSchedule = @p0", IdSchedule);
		}
	}
}
