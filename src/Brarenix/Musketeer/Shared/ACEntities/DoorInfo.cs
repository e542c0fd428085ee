using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// A door of a panel and its settings.
	/// </summary>
	[Serializable]
	public class DoorInfo : BaseEntityInfo
	{
		public int IdPanel;

		/// <summary>
		/// The door number on its panel, from 1.
		/// </summary>
		public int wDoorNumber;

		/// <summary>
		/// The lock output, by its number on the panel.
		/// </summary>
		public int IdOutput;

		public byte wAutoRelock;

		public bool bFirstDelay;

		public bool bRex;

		public bool bPolarity;

		public bool Input425Monitor;

		public bool bHeldAlert;

		public bool bForced;

		/// <summary>
		/// Only minutes and seconds are used, as are those of the other times.
		/// </summary>
		public DateTime dtStrike;

		public DateTime dtStrikeExtended;

		public DateTime dtHeldAlert;

		public DateTime dtForced;

		/// <summary>
		/// Whether the door is interlocked with the other doors of its panel.
		/// </summary>
		public bool bInterlock;

		/// <summary>
		/// The door's state as its panel reported it.
		/// </summary>
		public byte wStatus;

		public byte wStatusManual;

		public eCameraType eCameraType;

		public int iCamera;

		public DateTime dtVitraxRecording;

		/// <summary>
		/// What the clients do with the camera when the door opens: 1 live view (when a warning
		/// of the door has popups), 2 popup window.
		/// </summary>
		public byte iCameraOption;
	}
}
