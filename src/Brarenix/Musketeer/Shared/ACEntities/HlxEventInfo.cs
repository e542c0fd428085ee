using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// An event of an HLX panel's event log.
	/// </summary>
	[Serializable]
	public class HlxEventInfo : BaseEntityInfo
	{
		public int PanelId;

		/// <summary>
		/// The event's place in the panel's log.
		/// </summary>
		public int EventNum;

		public DateTime EventDate;

		public eHlxEventType EventType;

		/// <summary>
		/// The zone, user or device that reported the event.
		/// </summary>
		public byte EventReporter;

		/// <summary>
		/// True when the last insert stored the event; false when the database held it already.
		/// </summary>
		public bool SavedNow;
	}
}
