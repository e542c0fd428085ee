using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// A link between an HLX alarm panel and an access-control panel.
	/// </summary>
	[Serializable]
	public class HLXACLinkInfo : BaseEntityInfo
	{
		/// <summary>
		/// The HLX panel of the link.
		/// </summary>
		public int IdHlxPanel;

		/// <summary>
		/// The access-control panel of the link.
		/// </summary>
		public int IdPanel;

		/// <summary>
		/// The access-control panel of the link, as the engine names it (IdPanel).
		/// </summary>
		public int PanelId { get { return IdPanel; } set { IdPanel = value; } }

		/// <summary>
		/// The network of the access-control panel.
		/// </summary>
		public int NetworkId;

		/// <summary>
		/// The HLX event that runs the link.
		/// </summary>
		public eHlxEventType eHlxEventTypeLink;

		/// <summary>
		/// The time zone in which the link runs.
		/// </summary>
		public int IdTimeZone;

		/// <summary>
		/// What the link acts on: a door relay, an output or a camera (DestinationId).
		/// </summary>
		public eHLXACLinkDestinationType eHLXACLinkDestinType;
		public int DestinationId;

		/// <summary>
		/// The manual operation on the relay or output, and its time (the time of day is the duration).
		/// </summary>
		public int wOperation;
		public DateTime dtTime;

		/// <summary>
		/// For a camera: its type, its ViTrax server, the popup a client shows and how long it records.
		/// </summary>
		public eCameraType eCameraType;
		public int ServerVitraxId;
		public eCameraPopupOption eCameraPopupOption;
		public DateTime dtVitraxRecording;
	}
}
