using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// Command byte of an HLX frame (BaseHlxMessage sends the low byte) and of the panel's answer, and the operations
	/// and events of the HLX panels. Linked messages, which are never sent themselves, may use values above 255.
	/// </summary>
	/// <remarks>
	/// The first commit numbers the requests 23, 30, 91, 97 to 109 and 114, their answers (the request + 128, and 130
	/// and 87), the linked requests 98, 104 and 355 and the expected answer 255 of a linked message. All other values
	/// are assigned here so that sender, parser and the panel simulator agree: the other requests are lower-case
	/// letters answered by the letter + 128, downloads are upper-case letters answered by the acknowledge 130, a linked
	/// message takes the command of one of its parts (as 98 and 104 do), and client events lie above 255.
	/// </remarks>
	[Serializable]
	public enum eHlxCommands
	{
		// Start of a file download, and the linked message that carries the file (FullDownloadFileMessage starts with
		// StartDownloadFileMessage under the same command).
		MSG_HLX_DOWN_FILES = 24,

		// One block of a file download.
		MSG_HLXDOWNLOADBLOCKFILE = 25,

		// End of a file download.
		MSG_HLXENDDOWNLOADFILE = 26,

		// Start of a firmware upgrade, and the linked message that carries the firmware.
		MSG_HLXUPGRADEFIRMWARE = 27,

		// One block of a firmware upgrade (DownloadBlockFirmwareMessage), between the start and the end.
		MSG_HLXDOWNLOADBLOCKFIRMWARE = 28,

		// End of a firmware upgrade (EndFirmwareUpdateMessage).
		FirmwareEndCommandSentFromPanelToSecurityKeypadAndExpanderModules = 29,

		// Cancel a firmware upgrade (CancelFirmwareUpdateMessage).
		FirmwareCancelCommandSentFromPanelToSecurityKeypadAndExpanderModules = 31,

		// GPRS settings download (GPRSSettingsDownloadMessage): its request 91 is no lower-case letter, so the download
		// takes the request - 32 like the others.
		MSG_HLX_GPRSDOWN = 59,

		// Security configuration download (SecurityInfoDownloadMessage).
		MSG_HLX_SECURITYDOWN = 65,

		// Automation configuration download; the linked message starts with it.
		MSG_HLX_AUTOMATIONCONFIGDOWN = 66,

		// Global communication settings download (GlobalCommunicationSettingsDownloadMessage).
		MSG_HLX_GLOBALCOMMUNICATIONDOWN = 67,

		// Communication numbers and codes download; the linked message starts with it.
		MSG_HLX_COMMUNICATIONDOWN = 68,

		// Enrolling download; the linked message starts with it.
		MSG_HLX_ENROLLINGDOWN = 69,

		// Panel information download (PanelInformationDownloadMessage).
		MSG_HLXPANELINFODOWN = 72,

		// Installer code download; its acknowledge stores the old installer code (OnAcknowledgeReceived).
		Door_Settings_Write = 73,
		InstallerCode = Door_Settings_Write,

		// Messages configuration download (MessagesConfigurationDownloadMessage).
		MSG_HLX_MESSAGESCONFIGDOWN = 75,

		// Automation key option download (AutomationKeyOptionDownloadMessage).
		SecurityCommandSentFromPanelToSecurityKeypad = 77,

		// Remote PC activation (SystemStatusRemotePcActivationMessage, HlxRemotePCActivationEventArgs).
		RemoteActivation = 80,

		// System status and clock download (SystemStatusDownloadMessage, HlxSystemStatusEventArgs).
		SystemStatus = 83,

		// Change of the panel's line speed (ChangeBoudrateMessage); no request reads it back.
		MSG_HLX_CHANGEBAUDRATE = 84,

		// Authorization codes download.
		RequestLPACodesDownload = 85,

		// Keep-alive status (first commit: KeepAliveRequestMessage, 30 answered by 87).
		KEEP_ALIVE_STATUS_REQUEST = 87,

		// Zone information download (ZoneInformationDownloadMessage).
		MSG_HLX_ZONEINFODOWN = 90,

		// Automation configuration request; the linked request that starts with it has the same command (first commit:
		// 98 answered by 226, container 98).
		MSG_HLX_AUTOMATIONCONFIGREQ = 98,

		// Enrolling request; the linked request starts with it (first commit: 101 answered by 229).
		MSG_HLX_ENROLLINGREQ = 101,

		// Restore the panel to defaults (RestorePanelToDefaultsMessage, HlxRestoreDefaultSettingsEventArgs).
		CmdyDefaults = 102,
		SetDefault = CmdyDefaults,

		// Events log request; the linked request is made of them (first commit: 103 answered by 231).
		MSG_HLX_EVENTSLOGREQ = 103,

		// Panel information request; the linked request that reads installer code and panel information (first commit:
		// container 104).
		MSG_HLXPANELPARA = 104,

		// Reset the panel (ResetPanelMessage).
		CmdyDpm = 106,

		// RSSI request (RSSIRequestMessage).
		CmdyRssiReq = 113,

		// System status request (SystemStatusRequestMessage); the status job of a client (RequestStatus, handled as
		// StatusRequest).
		CmdySsReq = 115,
		StatusRequest = CmdySsReq,
		RequestStatus = CmdySsReq,
		ePanelArmChange = CmdySsReq,

		// Zone bypass request (SystemBypassInfoRequestMessage).
		SystemBypassInfoRequestMessage = 121,

		// Zone information request (ZoneInformationRequestMessage).
		CmdZiReq = 122,

		// Acknowledge with an eHlxAcknowledgeResponse byte, the answer of every download (first commit:
		// SoundSelectedVoiceMessage expects 130).
		SEND_ACKNOWLEDGE = 130,
		ResponseFromPanelToManagementSoftware = SEND_ACKNOWLEDGE,
		MSG_HLX_DOWN_FILES_RESP = SEND_ACKNOWLEDGE,

		// Negative acknowledge with the number of the block to send again.
		SEND_NAK = 131,

		// GPRS settings (first commit: 91 answered by 219).
		GPRS_SETTINGS_REQUEST = 219,

		// Security configuration (first commit: 97 answered by 225).
		SECURITY_RESPONSE = 225,

		// Automation configuration (first commit: 98 answered by 226).
		AUTOMATION_CONFIG_REQUEST = 226,

		// Global communication settings (first commit: 99 answered by 227).
		GLOBAL_COMMUNICATION_SETTINGS_REQUEST = 227,

		// Communication numbers and codes (first commit: 100 answered by 228).
		COMMUNICATIONS_REQUEST = 228,

		// Enrolling (first commit: 101 answered by 229).
		ENROLLING_REQUEST = 229,

		// End of the erase after a restore to defaults (102 + 128).
		HLX_PING_ASCII = 230,

		// Events log (first commit: 103 answered by 231).
		EVENTS_VALUES_REQUEST = 231,

		// Panel information (first commit: 104 answered by 232).
		PANEL_INFO_RESPONSE = 232,

		// Installer code (first commit: 105 answered by 233).
		INSTALLER_CODE_REQUEST = 233,

		// Messages configuration (first commit: 107 answered by 235).
		KEEP_ALIVE_MESSAGES_REQUEST = 235,

		// Maintenance configuration, received and dropped (first commit: 108 answered by 236).
		KEEP_ALIVE_MESSAGE_ASCII_REQ = 236,

		// Automation key option (first commit: 109 answered by 237).
		AUTOMATION_KEY_OPTION_REQUEST = 237,

		// RSSI values (113 + 128).
		CmdyRssiRsp = 241,
		RSSI_VALUE_REQUEST = CmdyRssiRsp,

		// Index of the next events block (first commit: 114 answered by 242).
		NEXT_PACKET_INDEX = 242,

		// System status (115 + 128).
		CmdySsRsp = 243,
		SYSTEM_PARTIAL_DOWNLOAD_REQUEST = CmdySsRsp,

		// Zone bypass (121 + 128).
		SystemBypassInfoResponseMessage = 249,
		SYSTEM_BYPASS_REQUEST = SystemBypassInfoResponseMessage,

		// Zone information (122 + 128).
		CmdZiRsp = 250,
		WRITE_CONFIG_DATA = CmdZiRsp,

		// Expected answer of a linked message, which never arrives: the part in flight is checked instead (first commit:
		// 255).
		MSG_HLX_OPERATION_OUTOFRANGE = 255,

		// Client event: the HLX status changed.
		HlxStatusChanged = 257,
		DisplayDummyData = HlxStatusChanged,

		// Communication request, the linked request of communication numbers, GPRS and global settings (first commit:
		// 355).
		MSG_HLX_COMMUNICATIONREQ = 355
	}
}
