/*
 * Holds one user's settings in the fixed form they take on the server side. One constructor builds
 * an empty record for a slot number and marks it for erasing. The other copies an EmployeeInfo and
 * derives the flag bits, the counter, the checked dates and the PIN lengths. That constructor
 * changes the given EmployeeInfo when its counter is UInt16.MaxValue, and this change happens
 * before the flags are built.
 */
using Brarenix.Musketeer.Shared.ACEntities;
using System;
using System.Collections.Concurrent;

namespace Brarenix.Musketeer.Server
{
    internal struct UserInfo
    {
        #region Variables

        public readonly int UserNum;
        public readonly string Pin;
        public readonly int PinLength;
        /// <summary>
        /// StartDate and ExpirationDate are the only writable fields, so they can be changed after
        /// construction.
        /// </summary>
        public DateTime StartDate;
        public DateTime ExpirationDate;
        public readonly short OutGroup;
        /// <summary>
        /// Bit layout, as the second constructor builds it: 0x02 extended, 0x08 handicap, 0x10
        /// access denied, 0x20 has an output group, 0x40 master user, 0x80 counter enabled.
        /// </summary>
        public readonly byte Flags;
        public readonly byte[] Timezones;
        public readonly bool NewCounter;
        public readonly short Counter;
        public readonly bool Erase;
        public readonly bool ValidDate;
        public readonly EmployeeInfo Info;
        public readonly string DuressPinCode;
        public readonly int DuressLength;
        public readonly byte ParkingSubGroup;
        public readonly byte GroupCardAndCard;
        public readonly byte AntipImmunity;
        public readonly bool InterlockGroupImmunity;
        public readonly byte DualAuthenticationForceTimezone;
        public readonly byte DualAuthenticationImmunityTimezone;
        public readonly bool DualAuthenticationTimezoneIsEnabled;

        #endregion

        #region Constructors

        /// <summary>
        /// Builds an empty record for a slot, with blank PINs, zero-tick dates and Erase set to
        /// true.
        /// </summary>
        public UserInfo(ushort usrnum)
        {
            Info = null;

            UserNum = usrnum;
            Pin = string.Empty;
            PinLength = 0;
            // Tick zero is the earliest DateTime value, which leaves both dates unset.
            StartDate = new DateTime(0);
            ExpirationDate = new DateTime(0);
            OutGroup = 0;
            Flags = 0;
            Timezones = new byte[0];
            NewCounter = false;
            Counter = 0;
            Erase = true;
            ValidDate = false;

            DuressPinCode = string.Empty;
            DuressLength = 0;
            ParkingSubGroup = 0;
            GroupCardAndCard = 0;
            AntipImmunity = 0;
            InterlockGroupImmunity = false;

            DualAuthenticationForceTimezone = 0;
            DualAuthenticationImmunityTimezone = 0;
            DualAuthenticationTimezoneIsEnabled = false;
        }

        /// <summary>
        /// Builds a record from an employee; the record keeps a reference to that same object in
        /// Info.
        /// </summary>
        public UserInfo(EmployeeInfo info, int pnlid)
        {
            Info = info;

            UserNum = info.iEmpSlot;
            // A null PIN gives length 0 and an empty Pin, so neither field is ever null.
            PinLength = info.tCodePIN?.Length ?? 0;
            Pin = string.IsNullOrEmpty(info.tCodePIN) ? string.Empty : info.tCodePIN;
            StartDate = Brarenix.Musketeer.Server.UserMessageDateValidator.ValidDateUserSettings(info.dtStartDate);
            // The stop date is only checked when date validity is on; otherwise it is copied as it
            // stands.
            ExpirationDate = info.bValidDate ? Brarenix.Musketeer.Server.UserMessageDateValidator.ValidDateUserSettings(info.dtStopDate) : info.dtStopDate;
            OutGroup = (short)info.IdOutputsGroup;
            // The array is assigned, not copied, so it is the same array as info.IdTZReader.
            Timezones = info.IdTZReader;

            NewCounter = true;
            // A counter of UInt16.MaxValue turns counting off on the source object itself, which
            // also clears the 0x80 flag below.
            if (info.iCounter == UInt16.MaxValue)
            {
                info.bEnabledCount = false;
                Counter = 0;
            }
            else
            {
                if (info.bEnabledCount)
                {
                    Counter = (short)info.iCounter;
                }
                else
                {
                    Counter = 0;
                }
            }

            // The bits don't overlap, so the sum works like a bitwise OR; for example, extended
            // plus master user gives 0x02 + 0x40 = 0x42.
            Flags =
                (byte)
                (
                    (info.bExtended ? 0x02 : 0) +
                    (info.bHandicap ? 0x08 : 0) +
                    (info.bAccessDenied ? 0x10 : 0) +
                    (info.IdOutputsGroup > 0 ? 0x20 : 0) +
                    (info.bMasterUser ? 0x40 : 0) +
                    (info.bEnabledCount ? 0x80 : 0)
                );


            Erase = false;
            ValidDate = info.bValidDate;
            DuressLength = info.tCodePINDuress?.Length ?? 0;
            DuressPinCode = string.IsNullOrEmpty(info.tCodePINDuress) ? string.Empty : info.tCodePINDuress;
            ParkingSubGroup = (byte)info.wParkingSubGroup;
            GroupCardAndCard = (byte)info.wCardAndCardGroup;
            // This shifts the stored level down by one; for example, 1 becomes 0 and 4 becomes 3.
            AntipImmunity = (byte)(info.iAntipassbackImmunity - 1); //Anti-passback immunity (0–3) bit (The user can neglect Anti-passback)
            InterlockGroupImmunity = info.bInterlockGroupImmunity; //Interlock group immunity bit (The user can neglect Interlock group rules)

            DualAuthenticationForceTimezone = 0;
            DualAuthenticationImmunityTimezone = 0;
            DualAuthenticationTimezoneIsEnabled = info.DualAuthenticationTimezoneIsEnabled;

            // The two timezone bytes stay 0 unless dual authentication by timezone is enabled.
            if (info.DualAuthenticationTimezoneIsEnabled)
            {
                DualAuthenticationForceTimezone = info.DualAuthenticationForceTimezone;
                DualAuthenticationImmunityTimezone = info.DualAuthenticationImmunityTimezone;
            }
        }

        #endregion
    }
}
