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

		/// <summary>
		/// Whether an event of this category (eEventCategory) is an access request an AC-825 panel
		/// in configuration mode asks the server to decide: a card or a PIN presented.
		/// </summary>
		public static bool IsConfigurationModeEvent(int eventType)
		{
			switch ((eEventCategory)eventType)
			{
				case eEventCategory.Card:
				case eEventCategory.CardMIFARE:
				case eEventCategory.Keypad:
					return true;
				default:
					return false;
			}
		}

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

		/// <summary>
		/// The reader of the event, when it has one.
		/// </summary>
		public ReaderInfo ReaderInfo;

		/// <summary>
		/// The door of the event, when it has one.
		/// </summary>
		public DoorInfo Door;

		/// <summary>
		/// The warnings set up for the door of the event.
		/// </summary>
		public DoorWarningInfo[] DoorWarnings;

		/// <summary>
		/// The snapshot taken for the event by its camera.
		/// </summary>
		public CameraSnapshotsInfo CameraSnapshot;

		/// <summary>
		/// The user group of a car-park event.
		/// </summary>
		public byte wCarParkingSubGroup;

		/// <summary>
		/// The colour of the user, for the clients.
		/// </summary>
		public int cColor;

		/// <summary>
		/// The biometric terminal of the event.
		/// </summary>
		public int IdTerminal;

		/// <summary>
		/// Whether the event is an access denial (its category, iEventType, is one of the denied ones).
		/// </summary>
		public bool IsAccessDeniedEvent()
		{
			switch ((eEventCategory)iEventType)
			{
				case eEventCategory.AccessUnauthorized:
				case eEventCategory.AccessDeniedExitCarPark:
				case eEventCategory.AccessDeniedExitReader:
				case eEventCategory.AccessDeniedUnknown:
				case eEventCategory.CanvasCardAccessDenied:
				case eEventCategory.EC_ACCESS_DENIED:
				case eEventCategory.PINUnAuthorized:
				case (eEventCategory)eEventTypeDenied.AccessDeniedVehicle:
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Whether the event is an access event: a granted access or a denial.
		/// </summary>
		public bool IsAccessEvent()
		{
			switch ((eEventCategory)iEventType)
			{
				case eEventCategory.AccessAuthorizedWithoutCard:
				case eEventCategory.AccessGranted:
				case eEventCategory.AccessPINAuthorized:
				case eEventCategory.ECAccess:
				case eEventCategory.ECAccess_Recorded:
				case eEventCategory.ECAccess_WithOutVideoRecord:
				case eEventCategory.ECPinAccess:
				case eEventCategory.ECPinAccessWithoutSlot:
				case eEventCategory.ECPinAccessWithoutSlotGAndFReq:
				case eEventCategory.EC_CARPARKING_GRANTED:
				case eEventCategory.EC_CARPARKING_GRANTED_FULL:
				case eEventCategory.EC_CREDENTIAL_GRANTED:
				case eEventCategory.EC_REQUEST_POINT_GRANTED:
					return true;
				default:
					return IsAccessDeniedEvent();
			}
		}

		/// <summary>
		/// The input of a relay-off event: its event source numbers the input from 1.
		/// </summary>
		public static int InputSlotByEventSource(int source)
		{
			return source;
		}

		/// <summary>
		/// The output of a relay-on event: its event source numbers the output from 1.
		/// </summary>
		public static int OutputSlotByEventSource(int source)
		{
			return source;
		}
	}
}
