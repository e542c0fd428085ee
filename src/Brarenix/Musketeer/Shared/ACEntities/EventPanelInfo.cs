using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// An event a panel, camera or licence-plate reader reported, as the server stores it.
	/// </summary>
	[Serializable]
	public class EventPanelInfo : BaseEntityInfo
	{
		/// <summary>
		/// The date of an event whose date is not known, and of the last event of a panel that has none.
		/// </summary>
		public static readonly DateTime UNKNOWN_DATE = new DateTime(1900, 1, 1);

		public int IdNetwork;

		public int IdPanel;

		/// <summary>
		/// The reader the event happened at, 0 for none.
		/// </summary>
		public int IdReader;

		/// <summary>
		/// The user (employee) the event concerns, 0 for none.
		/// </summary>
		public int IdEmpNum;

		/// <summary>
		/// The user's slot in the panel.
		/// </summary>
		public int IdEmpSlot;

		/// <summary>
		/// The card's slot in the panel.
		/// </summary>
		public int IdCardSlot;

		public ulong iCardCode;

		public int iSiteCode;

		/// <summary>
		/// The camera that reported the event or that belongs to it, 0 for none.
		/// </summary>
		public int CameraId;

		/// <summary>
		/// The event's number in the panel's own event buffer.
		/// </summary>
		public int iEventNum;

		/// <summary>
		/// The event category (eEventCategory) as the panel sends it.
		/// </summary>
		public byte iEventType;

		public byte iEventSubType;

		/// <summary>
		/// What in the panel raised the event (reader, door, input, output …).
		/// </summary>
		public byte iEventSource;

		/// <summary>
		/// When the event happened, by the panel's clock.
		/// </summary>
		public DateTime dtEventReal = UNKNOWN_DATE;

		/// <summary>
		/// When the event reached the server.
		/// </summary>
		public DateTime dtEventUpload = UNKNOWN_DATE;

		/// <summary>
		/// The event raised an alarm (a link of the panel defines it as one).
		/// </summary>
		public bool bAlarm;

		/// <summary>
		/// The name shown with the event: the user's name, or what the event is.
		/// </summary>
		public string tFullName = string.Empty;

		/// <summary>
		/// The link that an alarm event set off, when the engine found one.
		/// </summary>
		public LinksPanelInfo LinksInfo;

		/// <summary>
		/// The description of an event by its type, sub-type and source, as the numbers the panel
		/// gave (the texts of these codes are resources that are not part of the project).
		/// </summary>
		public static string SetEventDescription(int type, int subType, int source)
		{
			return type + "/" + subType + "/" + source;
		}

		/// <summary>
		/// Gives the event a name to show when it has none: its location.
		/// </summary>
		public void FillFullName()
		{
			if (string.IsNullOrEmpty(tFullName))
				tFullName = tDesc ?? string.Empty;
		}
	}
}
