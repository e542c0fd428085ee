namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// The category of a panel event (EventPanelInfo.iEventType): what happened, as the panels report it
	/// and as the server classifies it. A category whose code the code shows (the panels' event type, byte 5 of
	/// an uploaded event: 1-5 power, battery and enclosure, 17-19 granted, 33-35 denied, 49-52 relays and
	/// inputs, 97 input, 99 alarm, 145-147 and 176-177 car park, 160 SD card, 193-195 configuration mode,
	/// 198 database empty) has that code; the others have this build's own values from 208 on, which no
	/// panel event carries (the engine takes types 17-207). A byte, as EventPanelInfo.iEventType is
	/// (Enum.IsDefined is asked with the byte).
	/// </summary>
	public enum eEventCategory : byte
	{
		AccessArmingFailed1 = 208,
		AccessArmingFailed2 = 209,
		/// <summary>
		/// A card granted (17), whose user's and card's slots in the panel EventUser reads.
		/// </summary>
		AccessAuthorized = EC_CREDENTIAL_GRANTED,
		AccessAuthorizedWithoutCard = 211,
		AccessDeniedExitCarPark = 212,
		AccessDeniedExitReader = 213,
		AccessDeniedUnknown = 214,
		AccessGranted = 215,
		AccessPINAuthorized = 216,
		AccessTheftAlarm = 217,
		AccessUnauthorized = 218,
		Access_Network_Communication_Failure_SMS = 219,
		CanvasCardAccessDenied = 220,
		Card = 193,
		CardMIFARE = 194,
		Controller_Communication_Failure_SMS = 221,
		ECAccess = 222,
		ECAccess_Recorded = 223,
		ECAccess_WithOutVideoRecord = 224,
		ECDoNotCloseDoor_AdminSchedule = 225,
		ECGuestOpenPermanently = 226,
		ECPinAccess = 227,
		ECPinAccessWithoutSlot = 228,
		ECPinAccessWithoutSlotGAndFReq = 229,
		ECReferenceCardOpen = 230,
		ECUseLastBC_UserAndAdmin = 231,
		EC_ACCESS_DENIED = 33,
		EC_ALARM = 99,
		EC_AUTHENTICATE_FAILURE = 232,
		EC_AUTHENTICATE_PENDING = 233,
		EC_AUTHENTICATE_SUCCESS = 234,
		EC_AUX_RELAY_OFF = 52,
		EC_AUX_RELAY_ON = 50,
		EC_BATTERY_OFF = 4,
		EC_BATTERY_ON = 3,
		EC_CARPARKING_DENIED = 35,
		EC_CARPARKING_DENIED_FULL = 146,
		EC_CARPARKING_FULL = 176,
		EC_CARPARKING_GRANTED = 19,
		EC_CARPARKING_GRANTED_FULL = 145,
		EC_CARPARKING_INCORRECT_PASSAGE = 147,
		EC_CARPARKING_SPACES = 177,
		EC_CREDENTIAL_GRANTED = 17,
		EC_DB_EMPTY = 198,
		EC_DESFIRE_DIVERSIFIED_KEY_STATUS = 235,
		EC_DOOR_RELAY_OFF = 51,
		EC_DOOR_RELAY_ON = 49,
		EC_ENCLOSURE_OPEN = 5,
		EC_INPUT = 97,
		EC_INTERNET_PING_FAILURE = 236,
		EC_POWER_OFF = 2,
		EC_POWER_ON = 1,
		EC_REQUEST_POINT_DENIED = 34,
		EC_REQUEST_POINT_GRANTED = 18,
		EC_SD_CARD_VOLUME_ALERT = 160,
		EC_SYSTEM_START = 237,
		EVENT_CATEGORY_DENIED_NO_REPLY = 238,
		EVENT_CATEGORY_DENIED_NO_REPLY_DURESS = 239,
		EVENT_CATEGORY_KEYPAD_COMMAND = 240,
		EVENT_CATEGORY_REQUEST_TO_EXIT = 241,
		Fence_Network_Communication_Failure_SMS = 242,
		Keypad = 195,
		PINUnAuthorized = 243,
		ThreatLevel1 = 244,
		ThreatLevel2 = 245,
		ThreatLevel3 = 246,
		ThreatLevel4 = 247,
	}
}
