/*
 * Clamps a user's date setting into the fixed range from USER_START_DATE to USER_STOP_DATE, so
 * that a date outside the range becomes the nearest bound.
 */
using System;

namespace Brarenix.Musketeer.Server
{
    #region Class UserMessageDateValidator
    static class UserMessageDateValidator
    {
        private static readonly DateTime USER_START_DATE = new DateTime(2001, 1, 1, 1, 0, 0);
        private static readonly DateTime USER_STOP_DATE = new DateTime(2062, 12, 31, 23, 59, 0);

        internal static DateTime ValidDateUserSettings(DateTime ValidDate)
        {
            try
            {
                // Both bounds are inclusive: a date equal to either bound is returned as it is,
                // and one minute past USER_STOP_DATE returns USER_STOP_DATE.
                if (ValidDate < USER_START_DATE)
                    return USER_START_DATE;

                if (ValidDate > USER_STOP_DATE)
                    return USER_STOP_DATE;

                return ValidDate;
            }
            catch
            {
                return USER_START_DATE;
            }
        }
    }
    #endregion
}
