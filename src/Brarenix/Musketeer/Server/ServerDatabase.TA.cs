using System;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;

namespace Brarenix.Musketeer.Server
{
	/// <summary>
	/// Facade members of time attendance, time zones and holidays that the built code uses and no
	/// first-commit piece holds.
	/// </summary>
	public sealed partial class ServerDatabase
	{
		/// <summary>
		/// The name the time-attendance members give as the source of their error-log entries.
		/// </summary>
		private static string ApplicationName
		{
			get { return typeof(ServerDatabase).Assembly.GetName().Name; }
		}

		/// <summary>
		/// Every holiday (TimezoneChecker keeps those in force); null when the read fails twice.
		/// </summary>
		public HolidayInfo[] GetHolidays()
		{
			EnsureReadyAndTrack();
			try
			{
				return HolidayDB.Instance.GetHolidays();
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, true);
				return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2) ? null : GetHolidays();
			}
		}

		/// <summary>
		/// The holidays in force, as the panels are sent them; null when the read fails twice.
		/// </summary>
		public HolidayInfo[] GetHolidaysEnabled()
		{
			EnsureReadyAndTrack();
			try
			{
				return HolidayDB.Instance.GetHolidaysEnabled();
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, true);
				return RILCommonDebug.GetCallerFunction(1) == RILCommonDebug.GetCallerFunction(2) ? null : GetHolidaysEnabled();
			}
		}
	}
}
