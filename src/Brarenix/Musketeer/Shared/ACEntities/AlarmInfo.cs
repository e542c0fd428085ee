using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// An alarm: an event that a link defines as an alarm, to be shown to the operators of a computer.
	/// </summary>
	[Serializable]
	public class AlarmInfo : BaseEntityInfo
	{
		public EventPanelInfo EventInfo;

		/// <summary>
		/// The operator's remark on the alarm, if any (its text is tDesc).
		/// </summary>
		public BaseEntityInfo RemarkInfo;

		/// <summary>
		/// The computer the alarm is for, empty for every computer.
		/// </summary>
		public string tPCName = string.Empty;

		public DateTime dtAlarm;

		public bool bAcknowledged;
	}
}
