using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// A payment rate of a time-attendance schedule: from how many hours of a day it applies, and how much.
	/// </summary>
	[Serializable]
	public class TAPaymentInfo : BaseEntityInfo
	{
		public int IdSchedule;

		public eTAHourLevel eLevel;

		/// <summary>
		/// The hours worked in a day from which the rate applies.
		/// </summary>
		public double dFromHours;

		/// <summary>
		/// The rate, in percent of the regular pay.
		/// </summary>
		public double dRate = 100;
	}
}
