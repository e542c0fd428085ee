/*
 * Lazily created singleton that tells whether a time zone is active at the current local time. It
 * uses time zones, kept in a dictionary by ID, and enabled holidays, kept in an array, both loaded
 * from the database. UpdateTimezones and UpdateHolidays reload them only once the instance exists.
 * On a holiday only a time zone's holiday entries apply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;

namespace Brarenix.Musketeer.Server
{
    internal sealed class TimezoneChecker
    {
        #region c'tor
        private TimezoneChecker()
        {
            dctTimeZones = new Dictionary<int, TimezoneInfo>();
            GetTimezones();
            GetHolidays();
        }
        #endregion c'tor

        #region Properties
        public static TimezoneChecker Instance
        {
            get
            {
                return tzcInstance ?? (tzcInstance = new TimezoneChecker());
            }
        }
        #endregion Properties

        #region Statics
        public static void UpdateTimezones()
        {
            if (tzcInstance != null)
            {
                RILCommonDebug.DBG("UpdateTimezones");
                tzcInstance.GetTimezones();
            }
        }

        public static void UpdateHolidays()
        {
            if (tzcInstance != null)
            {
                RILCommonDebug.DBG("UpdateHolidays");
                tzcInstance.GetHolidays();
            }
        }
        #endregion Statics

        #region Public functions
        public bool IsTimezoneNow(int idtz)
        {
            // Passes checklastconnect as false, so the last-connect time is ignored.
            return IsTimezoneNow(idtz, new DateTime(0), false);
        }
        public bool IsTimezoneNow(int idtz, DateTime lastconnect, bool checklastconnect = true)
        {
            // IDs 1 and 2 are fixed answers that need no dictionary entry; any other unknown ID is
            // inactive.
            switch (idtz)
            {
                case ALWAYS: return true;
                case NEVER: return false;
                default: break;
            }
            if (!dctTimeZones.ContainsKey(idtz)) return false;
            
            bool _isholiday = false;
            var now = DateTime.Now;
            foreach (var h in hdiHolidays)
            {
                if (h.dtDate.Month == now.Month && h.dtDate.Day == now.Day)
                {
                    // A holiday matches on month and day, and also on year unless bEvery marks it
                    // as recurring every year.
                    if (h.bEvery || h.dtDate.Year == now.Year)
                    {
                        _isholiday = true;
                        break;
                    }
                }
            }

            var timezone = dctTimeZones[idtz];
            // An entry matches when its day fits (DayOfWeek 0 to 6 on ordinary days, HOLIDAY_DAY
            // on holidays) and now lies within its start and end times, both inclusive. With
            // checklastconnect the last connect must fall outside that window. For a window of
            // 08:00 to 17:00 checked at 09:00, a last connect at 07:30 gives true and one at 08:30
            // gives false. Only times of day are compared.
            return timezone.arrDays.Any(info => ((!_isholiday && info.eDay == (short)now.DayOfWeek) || (_isholiday && info.eDay == HOLIDAY_DAY)) &&
                                                (now.TimeOfDay >= info.tStart.TimeOfDay) && (now.TimeOfDay <= info.tEnd.TimeOfDay) && 
                                                (!checklastconnect || !((lastconnect.TimeOfDay >= info.tStart.TimeOfDay) && (lastconnect.TimeOfDay <= info.tEnd.TimeOfDay))));
        }
        #endregion Public functions

        #region Private functions

        private void GetTimezones()
        {
            try
            {
                // A duplicate ID makes Add throw; the catch logs it, and the dictionary keeps only
                // the entries added before it, or none if the query itself fails.
                dctTimeZones.Clear();
                foreach (var info in DB.Instance.GetTimezones())
                {
                    dctTimeZones.Add(info.ID, info);
                }
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e);
            }
        }

        private void GetHolidays()
        {
            try
            {
                // If this throws, hdiHolidays keeps its earlier value. On first load that value is
                // null, so it is set to an empty array and no day counts as a holiday.
                hdiHolidays = DB.Instance.GetHolidays().Where(h => h.bEnabled == true).ToArray();
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e);
                if (hdiHolidays == null) hdiHolidays = new HolidayInfo[0];
            }
        }
        #endregion Private functions

        #region Data

        private const int
            NEVER   = 1,
            ALWAYS  = 2;

        /// <summary>
        /// Lies outside DayOfWeek's range of 0 to 6, so holiday entries never match an ordinary
        /// day.
        /// </summary>
        private const short HOLIDAY_DAY = 7;

        private readonly Dictionary<int, TimezoneInfo> dctTimeZones;
        private HolidayInfo[] hdiHolidays;

        private static TimezoneChecker tzcInstance;
        #endregion Data
    }
}
