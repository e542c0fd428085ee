using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// The type byte of a record of an HLX panel's event log; 0xFF marks an unused record.
	/// </summary>
	[Serializable]
	public enum eHlxEventType : byte
	{
		Alarm = 1,
		Arm,
		Disarm,
		HomeArm,
		ZoneBypass,
		Tamper,
		AcFail,
		LowBattery,
		Panic,
		Restore
	}
}
