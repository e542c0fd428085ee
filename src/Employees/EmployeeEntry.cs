/*
 * Flattens an EmployeeInfo into fixed fields for a panel employee record, parsing PINs as hex and
 * packing options into one flag byte; a second constructor makes an empty default entry for a
 * slot.
 */
using System;
using System.Globalization;

using Brarenix.Musketeer.Shared.ACEntities;


namespace Employees
{
	internal struct EmployeeEntry
	{
		public EmployeeEntry(Brarenix.Musketeer.Shared.ACEntities.EmployeeInfo employee, int counterIndex) 
		{
			this.Employee = employee;
			this.Slot = employee.iEmpSlot;
			// A null or empty PIN is set to "0" on the passed EmployeeInfo itself, so the caller
			// sees the change.
			if (string.IsNullOrEmpty(employee.tCodePIN))
			{
				employee.tCodePIN = "0";
			}
			this.PinLength = employee.tCodePIN.Length;
			// The PIN is read as hex digits, so "1234" becomes 0x1234 (4660); PinLength keeps the
			// digit count, so leading zeros as in "0012" still count.
			this.PinCode = int.Parse(employee.tCodePIN, NumberStyles.HexNumber);
			this.StartDate = employee.dtStartDate;
			this.StopDate = employee.dtStopDate;
			this.OutputsGroup = (byte)((int)employee.IdOutputsGroup);
			// Bits: 2 extended, 8 handicap, 16 access denied, 32 any outputs group, 64 master
			// user, 128 counter enabled; extended plus master gives 66.
			this.Flags = (byte)((employee.bExtended ? 2 : 0) + (employee.bHandicap ? 8 : 0) + (employee.bAccessDenied ? 16 : 0) + (((int)employee.IdOutputsGroup > 0) ? 32 : 0) + (employee.bMasterUser ? 64 : 0) + (employee.bEnabledCount ? 128 : 0));
			this.TzReaderIds = employee.IdTZReader;
			this.NewCounter = employee.bNewCounter;
			// The per-index counter is used only when counting is enabled and that index exists;
			// otherwise iCounter is taken, cut to 16 bits.
			if (employee.bEnabledCount && employee.Counters.ContainsKey(counterIndex))
			{
				this.Counter = (short)employee.Counters[counterIndex];
			}
			else
			{
				this.Counter = (short)employee.iCounter;
			}
			this.IsDefault = false;
			this.ValidDate = employee.bValidDate;
			// Null gives length 0; a non-empty duress PIN is parsed as hex like the main PIN.
			this.DuressPinLength = (employee.tCodePINDuress == null) ? 0 : employee.tCodePINDuress.Length;
			this.DuressPin = (string.IsNullOrEmpty(employee.tCodePINDuress) ? 0 : int.Parse(employee.tCodePINDuress, NumberStyles.HexNumber));
			this.ParkingSubGroup = employee.wParkingSubGroup;
			this.CardAndCardGroup = employee.wCardAndCardGroup;
			// Stored one lower: an immunity of 1 becomes 0, and 0 wraps to 255 in the byte.
			this.AntipassbackImmunity = (byte)(employee.iAntipassbackImmunity - 1);
			this.InterlockGroupImmunity = employee.bInterlockGroupImmunity;
		}

		/// <summary>
		/// Default entry for an empty slot: no employee, zero PINs, dates at tick 0 and no reader
		/// time zones.
		/// </summary>
		public EmployeeEntry(ushort slot)
		{
			this.Employee = null;
			this.Slot = (int)slot;
			this.PinCode = 0;
			this.PinLength = 0;
			this.StartDate = new DateTime(0L);
			this.StopDate = new DateTime(0L);
			this.OutputsGroup = 0;
			this.Flags = 0;
			this.TzReaderIds = new byte[0];
			this.NewCounter = false;
			this.Counter = 0;
			this.IsDefault = true;
			this.ValidDate = false;
			this.DuressPin = 0;
			this.DuressPinLength = 0;
			this.ParkingSubGroup = 0;
			this.CardAndCardGroup = 0;
			this.AntipassbackImmunity = 0;
			this.InterlockGroupImmunity = false;
		}

		public readonly EmployeeInfo Employee;

		public readonly int Slot;

		public readonly int PinCode;

		public readonly int PinLength;

		public DateTime StartDate;

		public DateTime StopDate;

		public readonly byte OutputsGroup;

		public readonly byte Flags;

		public readonly byte[] TzReaderIds;

		public readonly bool NewCounter;

		public readonly short Counter;

		public readonly bool IsDefault;

		public readonly bool ValidDate;

		public readonly int DuressPin;

		public readonly int DuressPinLength;

		public readonly byte ParkingSubGroup;

		public readonly byte CardAndCardGroup;

		public readonly byte AntipassbackImmunity;

		public readonly bool InterlockGroupImmunity;
	}
}
