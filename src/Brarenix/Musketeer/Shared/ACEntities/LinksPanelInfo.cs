using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// A link of a panel: an event that starts an operation on a destination.
	/// </summary>
	[Serializable]
	public class LinksPanelInfo : BaseEntityInfo
	{
		public bool bEnabled;

		public int iPriority;

		public eEventType eEvent;

		public eLinkDestination eDestinationType;

		public byte wDestination;

		public eOperationLink eOperation;

		public int IdTimeZone;

		public bool bAlarm;

		public DateTime dtTime;

		public byte wPTZPresetPozition;

		public bool bGlobalOutput;

		/// <summary>
		/// Whether the link's global output is operated by hand.
		/// </summary>
		public bool bGlobalOutputManual;

		/// <summary>
		/// The kind of the link's source (wSource).
		/// </summary>
		public eLinkSorce eSourceType;

		/// <summary>
		/// The panel the link belongs to.
		/// </summary>
		public int IdPanel;

		/// <summary>
		/// The number of the link's source (input, reader, output or group) on its panel.
		/// </summary>
		public byte wSource;

		/// <summary>
		/// Texts of the link as the alarm notifications show them: what the event is, its
		/// destination, and how to handle it.
		/// </summary>
		public string tEventDesc = string.Empty;

		public string DestinationDesc = string.Empty;

		public string tHandleMsg = string.Empty;

		/// <summary>
		/// Set while a global output is held closed by a manual operation.
		/// </summary>
		public bool bGlobalOutputManualClosed;

		/// <summary>
		/// The next command of a toggling link: close when true, else open.
		/// </summary>
		public bool ToggleClose;

		public eCameraType eCameraType;

		public int iCamera;

		public eCameraPopupOption eCameraPopupOption;

		public DateTime dtVitraxRecording;
	}
}
