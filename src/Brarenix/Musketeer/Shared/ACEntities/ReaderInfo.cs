using System;
using System.Collections.Generic;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// A reader of a panel and its settings.
	/// </summary>
	[Serializable]
	public class ReaderInfo : BaseEntityInfo
	{
		public int IdPanel;

		/// <summary>
		/// The reader number on its panel, from 1.
		/// </summary>
		public int wReader;

		/// <summary>
		/// The reader type sent to the panel.
		/// </summary>
		public byte eReader;

		public byte eKeypad;

		public byte eOperation;

		public eOperationMode eOperationTZ;

		public int IdTimezone;

		public int IdTimezoneAntipass;

		public bool bReaderOut;

		public bool bOpenDoor;

		public bool bCounter;

		public bool bAntipassEnabled;

		public bool bAntipassSoft;

		/// <summary>
		/// Minutes, with the seconds as hundredths.
		/// </summary>
		public double dTimeAntipDelay;

		/// <summary>
		/// Set when the reader reads a custom format, sent as rules.
		/// </summary>
		public bool IsRuleType;

		public bool bCheckSite;

		public bool bRLed;

		public byte eCardAndCardUser;

		public byte DualAuthenticationSession;

		public byte DualAuthenticationTimeout;

		public bool DualAuthenticationIsEnabled;

		public List<SiteCodeInfo> SiteCodes = new List<SiteCodeInfo>();

		public ReaderFormatInfo[] ReaderFormats = new ReaderFormatInfo[0];

		/// <summary>
		/// The door the reader opens.
		/// </summary>
		public int IdDoor;

		/// <summary>
		/// The reader's state as its panel reported it (eOperationMode).
		/// </summary>
		public byte wStatus;

		public byte wStatusManual;

		public eCameraType eCameraType;

		public int iCamera;

		/// <summary>
		/// How long the camera records for an event of the reader.
		/// </summary>
		public DateTime dtVitraxRecording;

		/// <summary>
		/// What the clients do with the camera on an event: 1 live view, 2 popup window.
		/// </summary>
		public byte iCameraOption;

		/// <summary>
		/// The reader type of the second technology of a dual reader.
		/// </summary>
		public byte eReader2;

		/// <summary>
		/// Whether the camera of the reader acts on granted access events.
		/// </summary>
		public bool bCameraGranted;

		/// <summary>
		/// Whether the camera of the reader acts on recorded (type 25) and on other denied access
		/// events, and on logged car-park passages.
		/// </summary>
		public bool bCameraRecorded;

		public bool bCameraDenied;

		public bool bCameraLogged;
	}
}
