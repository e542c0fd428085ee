using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// An alarm: an event that a link defines as an alarm, to be shown to the operators of a computer.
	/// </summary>
	[Serializable]
	public class AlarmInfo : BaseEntityInfo
	{
		public EventPanelInfo Event;

		/// <summary>
		/// The computer the alarm is for, empty for every computer.
		/// </summary>
		public string tPCName = string.Empty;

		public DateTime dtAlarm;

		public bool bAcknowledged;
	}
}
