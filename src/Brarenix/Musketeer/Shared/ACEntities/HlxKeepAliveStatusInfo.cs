using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// The status of one partition of an HLX panel, as its keep-alive answer reports it.
	/// </summary>
	[Serializable]
	public class HlxKeepAliveStatusInfo
	{
		public bool Ready;

		public eArmMode Arm;

		public bool AcFail;

		public bool LowBattery;

		public bool SystemTamper;

		public bool SystemSupervision;

		public bool RFJamming;

		public bool NoTelephoneLine;

		public bool Panic;

		public bool MemoryAlarm;
	}
}
