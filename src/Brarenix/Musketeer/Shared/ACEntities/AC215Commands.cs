using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// Command byte of an AC-215 or AC-825 frame (offset 10, see BaseProtocolMessage.CreateMessage), the answer byte of
	/// the panel, the download job of a DownloadInfo, and the code of an event pushed to clients. AC825Commands is this
	/// enum under another name.
	/// </summary>
	/// <remarks>
	/// The bytes that the first commit names are kept: 0x10/0x91, 0x11/0x92, 0x12/0x93, 0x20, 0x48, 0x50, 0x80, 0x82,
	/// 0xC9, 0xD0, 0xD1 and 0xD7 from the numbered messages of the other version that match the messages of this one,
	/// 0x54, 0x64, 0x6A, 0x6B, 243 and 244 from the case names of the other version's AC-825 network, and the client
	/// event codes 0x00, 0x92 and 193. All other bytes are assigned here so that sender, parser and the panel
	/// simulators agree: a request that is answered with data is answered by its byte + 0x81, as in the bytes above,
	/// and every other command by the acknowledge 0x80.
	/// Several names of the code denote one byte. Each group below is one byte; the first name is the command of the
	/// message class, the others are the names under which the networks, the engine and the other version's files
	/// test it. Names that share a case list of one switch are kept apart.
	/// A download job (DownloadInfo.eCommand) is the command byte of the message it builds, the same for both
	/// protocols: AcNetworkBase queues INIT_PANEL for both networks, and Ac825Network queues ConfigurationMode for the
	/// CMD_UPDATE_SP case of its CreateMessage and handles its acknowledge under the same name. Jobs that build a
	/// message already named by another job take the bytes from 0xF0; client events take 0xB0 to 0xB8.
	/// </remarks>
	[Serializable]
	public enum AC215Commands : byte
	{
		// No command. Linked and answer-only messages keep it, AcknowledgeMessage waits for it, and a received 0 is
		// dropped as unknown (Ac825Network.Received). Also the client event code 0x00 of a failed network
		// (OnNetworkFailed; its twin in PanelEvents casts 0x00).
		None = 0x00,
		NOTHING = None,
		CMD_UNDEFINED = None,
		COMMAND_NONE = None,
		COMMND_GET_INPUT = None,
		ActiveInformation = None,

		// Set the panel clock. Network.Received (UpdateTime) and Ac825Network.Received (SetTime) stamp the clock when
		// the acknowledge comes back, so the name tested there is the command of UpdateTimeDateMessage.
		AC215_MSGcmd_set_time_date = 0x02,
		UPD_TIME = AC215_MSGcmd_set_time_date,
		UpdateTime = AC215_MSGcmd_set_time_date,
		SetTime = AC215_MSGcmd_set_time_date,
		SetTimeDate = AC215_MSGcmd_set_time_date,
		SETPANELTIME = AC215_MSGcmd_set_time_date,
		UPLOAD_PANEL_STATE = AC215_MSGcmd_set_time_date,

		// Start the bootloader (StartBootloaderProgramMessage). It is also the download job that builds that message
		// (StartFirmwareProgram, CMD_START_BOOTLOADER_PROGRAM), and StartProgram is the acknowledge case that lets the
		// panel enter the bootloader.
		AC215_MSGcmd_set_startprg = 0x03,
		cmdStartBootloaderProgram = AC215_MSGcmd_set_startprg,
		StartFirmwareProgram = AC215_MSGcmd_set_startprg,
		CMD_START_BOOTLOADER_PROGRAM = AC215_MSGcmd_set_startprg,
		StartProgram = AC215_MSGcmd_set_startprg,
		FirmwareDownload = AC215_MSGcmd_set_startprg,
		ACTIVATEPANELFIRMWARE = AC215_MSGcmd_set_startprg,
		D_DOOR_CONTROL = AC215_MSGcmd_set_startprg,

		// Special requests (SendSpecialRequestsMessage: reset, erase all data). The acknowledge case Reset reads the
		// message as SendSpecialRequestsMessage, SEND_SPECIAL_REQUESTS and Post231Complete test its PanelReset, and
		// AC_SendSpecialRequests logs it. InitPanelMessage carries the special request that erases the panel, so the
		// init download job (Init, INIT_PANEL, CMD_INITIALIZE_PANEL, DELETE_USER, which sets Initializing) is this byte
		// too, and GetMessageTimeout gives it the 40 s of the erase.
		AC215_MSGcmd_spacial_request = 0x04,
		cmdSpecialRequests = AC215_MSGcmd_spacial_request,
		SEND_SPECIAL_REQUESTS = AC215_MSGcmd_spacial_request,
		Post231Complete = AC215_MSGcmd_spacial_request,
		Reset = AC215_MSGcmd_spacial_request,
		AC_SendSpecialRequests = AC215_MSGcmd_spacial_request,
		Init = AC215_MSGcmd_spacial_request,
		INIT_PANEL = AC215_MSGcmd_spacial_request,
		DELETE_USER = AC215_MSGcmd_spacial_request,
		CMD_INITIALIZE_PANEL = AC215_MSGcmd_spacial_request,
		SetSystemProgramming = AC215_MSGcmd_spacial_request,
		SETPANELLCOMPARAM = AC215_MSGcmd_spacial_request,
		SET_FW = AC215_MSGcmd_spacial_request,
		CMD_GET_CARDS = AC215_MSGcmd_spacial_request,
		D_SET_PANEL_CONFIGURATION = AC215_MSGcmd_spacial_request,
		PANEL_UPDATE = AC215_MSGcmd_spacial_request,

		// Software reset into the bootloader. No message of this version sends it; the acknowledge cases EnterBootloader
		// and SoftwareReset disable the panel, and GetRetries gives it few tries.
		EnterBootloader = 0x05,
		SoftwareReset = EnterBootloader,
		ecHeartBeat = EnterBootloader,
		ACG_STATUS = EnterBootloader,
		SET_PANEL_STATE = EnterBootloader,
		SETNEWPANELFIRMWARE = EnterBootloader,
		OpenDoor = EnterBootloader,

		// Set the log severity of an AC-825 (SetLogSeverityMessage).
		SET_LOG_SEVERITY = 0x06,
		ChangeTheLOGSeverity = SET_LOG_SEVERITY,

		// Start a full upload of events (FullUploadMessage); answered by the keep-alive 0xC9.
		FULL_UPLOAD = 0x07,

		// Acknowledge case that moves a Started AC-825 to Running; no message of this version sends it.
		ConnectivityParameters = 0x08,
		SETUSERRIGHTS = ConnectivityParameters,

		// Acknowledge case that moves a Started AC-825 to Running; no message of this version sends it.
		ProgramAck = 0x09,
		CLEARUSER = ProgramAck,

		// Request the panel clock (RequestTimeDateMessage); answer 0x8B. Also its download job.
		eRequestTimeAndDateCommand = 0x0A,
		cmdRequestDateTime = eRequestTimeAndDateCommand,
		RequestTime = eRequestTimeAndDateCommand,
		CMD_GET_PANEL_TIME_DATE = eRequestTimeAndDateCommand,
		PanelStatus = eRequestTimeAndDateCommand,
		UPDATE_PANEL_IP = eRequestTimeAndDateCommand,
		D_SET_UTC_SUMMER_SW = eRequestTimeAndDateCommand,

		// Request user counters (RequestUsersStatusMessage); answer 0x8C. Also its download job.
		eUsersStatusCommand = 0x0B,
		cmdRequestUsers = eUsersStatusCommand,
		RequestUserProperties = eUsersStatusCommand,
		CMD_UPDATE_STATUS = eUsersStatusCommand,
		D_SAVE_POSITION = eUsersStatusCommand,
		OpenDoorWithSlot = eUsersStatusCommand,

		// Firmware data block (DownloadDataBlockMessage); the AC-215 panel answers 0x8D, the AC-825 panel 0x80 or 0x8D.
		eDownloadDataBlockCommand = 0x0C,
		DOWNLOAD_FIRMWARE = eDownloadDataBlockCommand,
		SetFactoryDefaultPrmMessage = eDownloadDataBlockCommand,
		NVM_ACK = eDownloadDataBlockCommand,
		FirmwareAck = eDownloadDataBlockCommand,

		// Request the panel password (RequestPanelPasswordMessage); answer 0x8E. Also its download job.
		eRequestPasswordCommand = 0x0D,
		ChallengePassword = eRequestPasswordCommand,
		D_LED = eRequestPasswordCommand,

		// Poll the events and status of an AC-215 (RequestEventMessage); answer 0x8F.
		eRequestEventsCommand = 0x0E,

		// Read the log severity of an AC-825 (GetLogSeverityMessage); answer 0x90.
		GET_LOG_SEVERITY = 0x0F,

		// Read the HEX file version of an AC-805 extension (RequestVersionOfHEXFile805Extension); answer 0x91. First
		// commit: EchoTestMessage sends 0x10 and checks the 0x91 answer. RaiseTimeOutNow re-enables the status polling
		// that its answer suspends.
		REQUEST_VERSION = 0x10,
		UPDATE_EVENT_NUMBER = REQUEST_VERSION,
		ReaderModeMessage = REQUEST_VERSION,
		Ac215MakeForceRelayToginleOn = REQUEST_VERSION,

		// Extension HEX file block (DownloadHEXfileAC825Extensions); answer 0x92. First commit: FirmwareAckMessage, 0x11
		// answered by 0x92 with a 12-byte payload.
		PROGRAM_AC825_EXTENSION_MESSAGE = 0x11,
		UPDATE_FR_OS = PROGRAM_AC825_EXTENSION_MESSAGE,
		Ac215ResetForceRelayToginleOn = PROGRAM_AC825_EXTENSION_MESSAGE,

		// Program one extension (ProgramAC825Extensions); answer 0x93. First commit: SetByteMessage, 0x12 answered by
		// 0x93, and PANEL_PING_12. Nack.REPLACE_EXT_805_UPLOAD_NOT_COMPLETED names it StartProgramAC825Extensions,
		// RaiseTimeOutNow casts it to ProgramAC825Extensions, GetMessageTimeout gives it ProgramAC825Extension_TIMEOUT.
		PROGRAM_AC825_EXTENSIONS = 0x12,
		StartProgramAC825Extensions = PROGRAM_AC825_EXTENSIONS,
		UPDATE_FR_AC825_PANEL = PROGRAM_AC825_EXTENSIONS,
		ProgramAC825Extension = PROGRAM_AC825_EXTENSIONS,
		FirmwareProgrammAC825Extensions = PROGRAM_AC825_EXTENSIONS,
		PANEL_PING_12 = PROGRAM_AC825_EXTENSIONS,

		// Configuration mode on or off (ConfigurationModeAC825Message). First commit: SetFlagMessage, 0x20 answered by
		// 0x80.
		CONFIGURATION_MODE = 0x20,
		ConfigurationModeAC825 = CONFIGURATION_MODE,
		SETCONFIGURATION = CONFIGURATION_MODE,

		// Manual input operation (InputManualMessage of both protocols). The manual operations keep one byte in both
		// protocols, because RaiseAnswerAck80, RaiseTimeOutNow and OnManualOperationState test one name for the messages
		// of both networks.
		eInputManualCommand = 0x21,
		cmdSetInputOperations = eInputManualCommand,
		InputManual = eInputManualCommand,
		SET_TIME_FORWARD_FALL = eInputManualCommand,
		AC_ReleaseInOutStatus = eInputManualCommand,
		GC215_PANEL_MANUAL_INPUT = eInputManualCommand,
		Ac215DoorSetOpenModeCommand = eInputManualCommand,
		InputPanelManually = eInputManualCommand,

		// Manual output operation (OutputManualMessage of both protocols).
		eOutputManualCommand = 0x22,
		cmdSetOutputOperations = eOutputManualCommand,
		OutputManual = eOutputManualCommand,
		SET_TIME_FORWARD_RISE = eOutputManualCommand,
		GC215_PANEL_MANUAL_OUTPUT = eOutputManualCommand,
		Ac215DoorSetLockDownModeCommand = eOutputManualCommand,

		// Manual reader operation (ReaderManualMessage, ReaderManual825Message).
		eReaderManualCommand = 0x23,
		cmdSetReaderOperations = eReaderManualCommand,
		ReaderManual = eReaderManualCommand,
		SET_TIME_FORWARD_DONE = eReaderManualCommand,
		AC_AddUpdateManualReaderControl = eReaderManualCommand,
		GC215_PANEL_MANUAL_READER = eReaderManualCommand,
		Ac215DoorSetControlledModeCommand = eReaderManualCommand,
		ReaderModeManuallyPanel = eReaderManualCommand,

		// Manual sounder operation (SounderManualMessage of both protocols); reported as a panel-wide manual operation
		// (BaseManual).
		AC215_MSGctrl_Sounder = 0x24,
		cmdSetSounderOperations = AC215_MSGctrl_Sounder,
		BaseManual = AC215_MSGctrl_Sounder,
		SET_TIME_FORWARD_CANCHED = AC215_MSGctrl_Sounder,
		AC_UpdateSounderManual = AC215_MSGctrl_Sounder,
		GC215_PANEL_READ_TIME = AC215_MSGctrl_Sounder,
		Ac215DoorSetFaultModeCommand = AC215_MSGctrl_Sounder,
		SounderPanelManually = AC215_MSGctrl_Sounder,

		// Forgive antipassback (ForgiveAntipassbackMessage, Forgive825AntipassbackMessage).
		eForgiveAntipassbackCommand = 0x25,
		FORGIVE = eForgiveAntipassbackCommand,
		ForgiveAntipassback = eForgiveAntipassbackCommand,
		FIRMWARE_UPDATE_CDT = eForgiveAntipassbackCommand,
		AC_AddUpdateAntipassBack = eForgiveAntipassbackCommand,
		GC215_REQUEST_ANTIPASSBACK = eForgiveAntipassbackCommand,
		Ac215DoorSetSecuredModeCommand = eForgiveAntipassbackCommand,
		AntiPBManualForgive = eForgiveAntipassbackCommand,
		AntipassbackReset = eForgiveAntipassbackCommand,

		// Full area of the global antipassback (FullAreaMessage of both protocols).
		eFullAreaCommand = 0x26,
		FULL_AREA = eFullAreaCommand,

		// Manual operation state on answer or timeout (RaiseAnswerAck80, RaiseTimeOutNow); no message of this version
		// sends it.
		SET_TIME_FORWARD_STOP = 0x27,

		// RaiseTimeOutNow fails a pending AC-825 init; no message of this version sends it.
		SET_EXTENSION_NUMBER = 0x28,
		EndProgramming = SET_EXTENSION_NUMBER,

		// RaiseTimeOutNow fails a pending AC-825 init; no message of this version sends it.
		UPDATE_EXTENSION_NUMBER = 0x29,
		EndProgrammingExtensions = UPDATE_EXTENSION_NUMBER,

		// Doors (UpdateDoorConfigurationsMessage, Update825DoorConfigurationsMessage), their download job and their log
		// row (SaveMessage).
		AC215_MSGcmd_set_door_conf = 0x30,
		cmdPanelLockDoor = AC215_MSGcmd_set_door_conf,
		UpdateDoorConfigurations = AC215_MSGcmd_set_door_conf,
		CMD_UPDATE_DOORS = AC215_MSGcmd_set_door_conf,
		AC_AddUpdateDoor = AC215_MSGcmd_set_door_conf,
		D_SET_DOOR = AC215_MSGcmd_set_door_conf,
		DOOR = AC215_MSGcmd_set_door_conf,
		UploadPanelEventFilter = AC215_MSGcmd_set_door_conf,

		// Event filter (UpdateEventFilterMessage of both protocols), its download job and its log row.
		AC215_MSGcmd_set_ev_filter = 0x31,
		cmdUpdateEventFilter = AC215_MSGcmd_set_ev_filter,
		UpdateEventFilter = AC215_MSGcmd_set_ev_filter,
		CMD_EVENT_FILTER = AC215_MSGcmd_set_ev_filter,
		ACModifyDateCardExpiration = AC215_MSGcmd_set_ev_filter,
		D_FILTER_CONFIGURATION = AC215_MSGcmd_set_ev_filter,
		FilterSending = AC215_MSGcmd_set_ev_filter,
		ConfigurationSource = AC215_MSGcmd_set_ev_filter,

		// Global antipassback readers (UpdateGlobalAntipassbackMessage of both protocols), their download job and their
		// log row.
		AC215_MSGcmd_set_global_antipass = 0x32,
		cmdUpdateGlobalAntipassback = AC215_MSGcmd_set_global_antipass,
		UpdateGlobalAntipass = AC215_MSGcmd_set_global_antipass,
		CMD_UPDATE_GLOBAL_ANTIPASSBACK = AC215_MSGcmd_set_global_antipass,
		AC_AddUpdateGlobalAntipassBack = AC215_MSGcmd_set_global_antipass,
		D_SET_READER = AC215_MSGcmd_set_global_antipass,
		READER = AC215_MSGcmd_set_global_antipass,
		GlobalAPConfiguration = AC215_MSGcmd_set_global_antipass,

		// Holidays (UpdateHolidaysMessage of both protocols), their download job and their log row.
		AC215_MSGcmd_set_holidays = 0x33,
		cmdUpdateHolidayDates = AC215_MSGcmd_set_holidays,
		UpdateAllHolidays = AC215_MSGcmd_set_holidays,
		CMD_UPDATE_HOLIDAYS = AC215_MSGcmd_set_holidays,
		AC_AddUpdateHoliday = AC215_MSGcmd_set_holidays,
		D_SET_SPECIAL_DAY = AC215_MSGcmd_set_holidays,
		HolidaysAct = AC215_MSGcmd_set_holidays,
		HolidayConfiguration = AC215_MSGcmd_set_holidays,

		// Cards of an AC-215 (UpdateIdCodesMessage); one card is its download job. SaveMessage names the AC-825 cards
		// apart (0x64).
		AC215_MSGcmd_set_idcode = 0x34,
		UpdateIdCodes1 = AC215_MSGcmd_set_idcode,
		CMD_UPDATE_PERSON_ID = AC215_MSGcmd_set_idcode,
		AC_AddUserCards = AC215_MSGcmd_set_idcode,
		D_USER_BY_CARD_CONFIGURATION = AC215_MSGcmd_set_idcode,
		DeleteOwner = AC215_MSGcmd_set_idcode,
		UploadUserData = AC215_MSGcmd_set_idcode,

		// Inputs (UpdateInputsConfigurationsMessage of both protocols), their download job and their log row.
		AC215_MSGcmd_set_inp_conf = 0x35,
		cmdSetInputsConfigurations = AC215_MSGcmd_set_inp_conf,
		UpdateInputsConfigurations = AC215_MSGcmd_set_inp_conf,
		CMD_UPDATE_INPUTS = AC215_MSGcmd_set_inp_conf,
		AC_AddUpdateInputExtended = AC215_MSGcmd_set_inp_conf,
		D_INPUT = AC215_MSGcmd_set_inp_conf,
		INPUT = AC215_MSGcmd_set_inp_conf,
		inputsConfiguration = AC215_MSGcmd_set_inp_conf,

		// Input groups (UpdateInputsGroupsMessage of both protocols), their download job and their log row.
		AC215_MSGcmd_set_zone_group = 0x36,
		UPD_OUTPUTprt = AC215_MSGcmd_set_zone_group,
		UpdateInputGroups = AC215_MSGcmd_set_zone_group,
		CMD_UPDATE_INPUTS_GROUPS = AC215_MSGcmd_set_zone_group,
		AC_AddUpdateInOutStatusGroup = AC215_MSGcmd_set_zone_group,
		D_INPUT_CONFIGURATION = AC215_MSGcmd_set_zone_group,
		INPUT_FOR_COMMAND = AC215_MSGcmd_set_zone_group,
		InputGroups = AC215_MSGcmd_set_zone_group,

		// Links (UpdateLinksConfigurationsMessage, Update825LinksConfigurationsMessage), their download job and their
		// log row.
		AC215_MSGcmd_set_links = 0x37,
		UPD_LINKSprt = AC215_MSGcmd_set_links,
		UpdateLinkConfigurations = AC215_MSGcmd_set_links,
		CMD_UPDATE_LINKS_DEFINITIONS = AC215_MSGcmd_set_links,
		AC_AddUpdatePanelIOLinks = AC215_MSGcmd_set_links,
		D_LINK_CONFIGURATION = AC215_MSGcmd_set_links,
		LinkPanel = AC215_MSGcmd_set_links,
		LinksConfigurationSource = AC215_MSGcmd_set_links,
		SetLinksPanel = AC215_MSGcmd_set_links,

		// Output groups (UpdateOutputsGroupsMessage of both protocols), their download job and their log row.
		AC215_MSGcmd_set_out_group = 0x38,
		UPD_OUTPUT = AC215_MSGcmd_set_out_group,
		UpdateLinkGroups = AC215_MSGcmd_set_out_group,
		CMD_UPDATE_OUTPUTS = AC215_MSGcmd_set_out_group,
		AC_AddUpdateInOutGroup = AC215_MSGcmd_set_out_group,
		D_OUTPUT_CONFIGURATION = AC215_MSGcmd_set_out_group,
		OUTPUT_FOR_COMMAND = AC215_MSGcmd_set_out_group,
		OutputGroups = AC215_MSGcmd_set_out_group,

		// Panel parameters (UpdatePanelConfigurationsMessage, Update825PanelConfigurationsMessage), their download job
		// and their log row. The AC-825 configuration-mode job (ConfigurationMode, iTemp1 =
		// CONFIGURATION_MODE_TIMEOUT_ON_NO_SD_CARD) is served by CMD_UPDATE_SP, and its acknowledge moves a Started
		// panel to Running.
		AC215_MSGcmd_set_panel_conf = 0x39,
		UPD_PANELPRM = AC215_MSGcmd_set_panel_conf,
		UpdatePanelConfiguration = AC215_MSGcmd_set_panel_conf,
		CMD_UPDATE_SP = AC215_MSGcmd_set_panel_conf,
		ConfigurationMode = AC215_MSGcmd_set_panel_conf,
		AC_AddUpdatePanel = AC215_MSGcmd_set_panel_conf,
		D_DOORS_CONFIGURATION = AC215_MSGcmd_set_panel_conf,
		GeneralSending = AC215_MSGcmd_set_panel_conf,
		SETUSER = AC215_MSGcmd_set_panel_conf,
		RestorePanelDriver = AC215_MSGcmd_set_panel_conf,

		// Reader (UpdateReaderConfigurationsMessage of both protocols, sent by FullUpdateReaderMessage), its download
		// job and its log row.
		AC215_MSGctrl_reader_conf = 0x3A,
		UPD_READER = AC215_MSGctrl_reader_conf,
		UpdateReader = AC215_MSGctrl_reader_conf,
		CMD_SEND_READ_CONF = AC215_MSGctrl_reader_conf,
		AC_UploadPanelDownloadStatus = AC215_MSGctrl_reader_conf,
		D_READER_CONFIGURATION = AC215_MSGctrl_reader_conf,
		ReaderFormat = AC215_MSGctrl_reader_conf,
		readersConfiguration = AC215_MSGctrl_reader_conf,

		// Custom reader settings (UpdateCustomReaderSettingsMessage).
		AC215_MSGcmd_reader_conf_custom = 0x3B,
		cmdSetCustomReaderConfigs = AC215_MSGcmd_reader_conf_custom,

		// Time zone (UpdateTimezonesMessage of both protocols), its download job and its log row.
		UPDATETIMEZONE = 0x3C,
		UPD_TIMEZONE = UPDATETIMEZONE,
		UpdateTimezone = UPDATETIMEZONE,
		CMD_UPDATE_TIMEZONE = UPDATETIMEZONE,
		AC_AddUpdateTimeZone = UPDATETIMEZONE,
		D_TIMEZONE_VALUE_SECTION = UPDATETIMEZONE,
		TimeZone = UPDATETIMEZONE,
		timeZonesConfiguration = UPDATETIMEZONE,

		// Users of an AC-215 (UpdateUserPropertiesMessage); one user is its download job. SaveMessage names the AC-825
		// users apart (0x3E).
		ACCESSCARDUPDATE = 0x3D,
		DeleteUserSlot = ACCESSCARDUPDATE,
		CMD_UPDATE_EMPLOYEE = ACCESSCARDUPDATE,
		AC_AddUpdateUserPrivilege = ACCESSCARDUPDATE,
		D_USER_CONFIGURATION = ACCESSCARDUPDATE,
		UserSending = ACCESSCARDUPDATE,
		UploadUserData2 = ACCESSCARDUPDATE,

		// Users of an AC-825 (UpdateUserPropertiesMessage).
		eUpdateUserCommand = 0x3E,
		AC_AddUpdateUserPrivilege825 = eUpdateUserCommand,
		UploadUserDataWiegand2 = eUpdateUserCommand,

		// Network and modem parameters with the panel password (UpdateNetworkModemMessage); also its download job.
		AC215_MSGcmd_set_drv_params = 0x3F,
		UpdateIP = AC215_MSGcmd_set_drv_params,
		AC_SetPanelAdministration = AC215_MSGcmd_set_drv_params,
		D_SET_PANEL_PASSWORD = AC215_MSGcmd_set_drv_params,
		Precutions = AC215_MSGcmd_set_drv_params,

		// Interlock groups (UpdateInterlockGroupMessage); also its download job.
		UPD_INTERLOCK = 0x41,
		CMD_UPDATE_INTERLOCK_GROUP = UPD_INTERLOCK,
		InterlockGroup = UPD_INTERLOCK,

		// Output definitions (UpdateOutputsDefinitionsMessage); also its download job.
		UPDATE_CONFIGURATION_IO_CONFIGURATION = 0x42,
		CMD_UPDATE_OUTPUTS_DEFINITIONS = UPDATE_CONFIGURATION_IO_CONFIGURATION,
		AllOutputsOn = UPDATE_CONFIGURATION_IO_CONFIGURATION,

		// User data and panel configuration sent back to an AC-825 that asks for them
		// (UpdateUserDataAndPanelConfigurationMessage).
		UPD_USERprt = 0x43,

		// HEX file type of a main-panel upgrade (tested in Ac825Network); no message of this version sends it.
		Cmd825_SetHexFileType = 0x44,
		broadcastStatus__ = Cmd825_SetHexFileType,

		// Sent without waiting for an answer (AcNetworkBase.SendMessage); no message of this version sends it.
		BACKUP_COMMAND = 0x45,
		Request4Activation = BACKUP_COMMAND,

		// Data request of the other version (DataRequestMessage); answer 0xC7.
		RequestData = 0x46,

		// Status request of an AC-825 (RequestStatusMessage). First commit: StatusRequestMessage, 0x48 answered by 0xC9.
		REQUEST_STATUS = 0x48,

		// Acknowledge that the server sends to a panel event frame (AcknowledgeMessage); no answer. First commit:
		// ResetMessage, 0x50 expecting 0x00.
		ACTING_ACK = 0x50,
		InitData = ACTING_ACK,

		// Global antipassback users sent while polling (RefreshGlobalAntipMessage); GetMessageTimeout gives it
		// GLOBAL_ANTIP_TIMEOUT. First commit: LINUX_SettingTime_54, the same case of the other version.
		UPDATE_GLOBAL_ANTPBK = 0x54,
		Global_AP_Commands = UPDATE_GLOBAL_ANTPBK,
		LINUX_SettingTime_54 = UPDATE_GLOBAL_ANTPBK,

		// Cards of an AC-825 (UpdateIdCodesMessage); GetMessageTimeout gives it 5 minutes and SaveMessage logs it apart.
		// First commit: GET_PASSBACK_STATUS_64, the same case of the other version.
		cmdUpdateCodes = 0x64,
		UploadCodes = cmdUpdateCodes,
		AC_AddUserCards825 = cmdUpdateCodes,
		GET_PASSBACK_STATUS_64 = cmdUpdateCodes,
		UploadUserDataWiegand = cmdUpdateCodes,

		// Request the firmware version (RequestFirmwareMessage of both protocols); answer 0xEB. GetRetries,
		// GetMessageTimeout (which casts it to RequestFirmwareMessage) and the download job name it. First commit:
		// NEGATIVE_OR_CONFIRM_ACK_6A, the same case of the other version. The firmware request that follows a network
		// connection (SendSoftwareVersion) is this job.
		eRequestFirmwareCommand = 0x6A,
		cmdRequestFirmwareVersion = eRequestFirmwareCommand,
		RequestFirmwareVersion = eRequestFirmwareCommand,
		RequestFirmware = eRequestFirmwareCommand,
		CMD_GET_PANEL_FIRMWARE = eRequestFirmwareCommand,
		ecTimeAnnounce = eRequestFirmwareCommand,
		SendSoftwareVersion = eRequestFirmwareCommand,
		NEGATIVE_OR_CONFIRM_ACK_6A = eRequestFirmwareCommand,
		P_GET_NETWORK = eRequestFirmwareCommand,
		CMD_GET_MEMORY = eRequestFirmwareCommand,
		UnlockTime = eRequestFirmwareCommand,
		GC215_COMMUNICATION_CONNECT = eRequestFirmwareCommand,

		// Firmware request of a newly initialised panel (GetMessageTimeout). First commit: DOWNLOD_NEW_PLATES_6B, the
		// same case of the other version.
		RequestFirmwareNewPanel = 0x6B,
		DOWNLOD_NEW_PLATES_6B = RequestFirmwareNewPanel,

		// Acknowledge. First commit: 0x20 and 0xD7 are answered by 0x80, and the networks raise AnswerAck80 on it. Every
		// configuration and manual command of both protocols expects it under its own name, so that the acknowledge case
		// of the network handles it.
		ACK = 0x80,
		Ack = ACK,
		AnswerOK = ACK,
		_RPY = ACK,
		AC215_MSGcmd_panel_conf_rep = ACK,
		ASTERIX_DATA_OK = ACK,
		eInputManualResponse = ACK,
		eOutputManualResponse = ACK,
		eReaderManualResponse = ACK,
		eForgiveAntipassbackResponse = ACK,
		eFullAreaAckCommand = ACK,
		eBootloaderExcuteCodeMessageResponse = ACK,
		rspInputOpResult = ACK,
		rspOutputOpResult = ACK,
		rspReaderOpResult = ACK,
		rspSounderOpResult = ACK,
		rspSpecialRequestsError = ACK,
		rspLockDoorResult = ACK,
		rspCustomReaderConfigsResult = ACK,
		rspFilterEventResult = ACK,
		rspGAPConfigurationsResult = ACK,
		rspUpdateHolidayDatesError = ACK,
		rspUpdateCodesError = ACK,
		rspInputConfigsResult = ACK,
		eUpdateUserResponse = ACK,
		SetFactoryDefaultPrmMessageReply = ACK,
		NVM_FORMAT = ACK,
		FirmwareUpdateReply = ACK,

		// Negative acknowledge, sent by either side (NackMessage). First commit: EchoMessage, 0x82 expecting 0x82.
		NACK = 0x82,
		Nack = NACK,

		// Panel clock.
		eUpdateTimeAndDateCommand = 0x8B,
		rspPanelDateTime = eUpdateTimeAndDateCommand,
		AnswerRealTimeClock = eUpdateTimeAndDateCommand,
		Time = eUpdateTimeAndDateCommand,
		CMD_ANSWER_GET_TIME = eUpdateTimeAndDateCommand,
		STANDALONE_MODE = eUpdateTimeAndDateCommand,
		TIMEZONELIST = eUpdateTimeAndDateCommand,
		PanelStatusResponse = eUpdateTimeAndDateCommand,

		// User counters.
		eUsersStatusResponse = 0x8C,
		rspUsersStatus = eUsersStatusResponse,
		AnswerUsersStatus = eUsersStatusResponse,
		Status = eUsersStatusResponse,
		CMD_ANSWER_STATUS_FOR_EMP = eUsersStatusResponse,
		GET_BITMAP = eUsersStatusResponse,
		CURRENTPANELUSERS = eUsersStatusResponse,

		// Firmware block acknowledge with an eFirmwareAck byte.
		eDownloadDataBlockCommand_Ack = 0x8D,
		FIRMWARE_CONTINUE = eDownloadDataBlockCommand_Ack,
		AnswerFirmwareAcknowledge = eDownloadDataBlockCommand_Ack,
		ExtFirmware = eDownloadDataBlockCommand_Ack,
		CMD_ANSWER_FIRMWARE = eDownloadDataBlockCommand_Ack,
		FIRMWARE_ACK = eDownloadDataBlockCommand_Ack,
		ANSWERFIRMWAREACK = eDownloadDataBlockCommand_Ack,
		NVM_DATA = eDownloadDataBlockCommand_Ack,
		FirmwareAckResponse = eDownloadDataBlockCommand_Ack,

		// Panel password.
		eRequestPasswordResponse = 0x8E,
		AnswerChallenge = eRequestPasswordResponse,
		PasswordRecieved = eRequestPasswordResponse,
		OPEN_SESSION = eRequestPasswordResponse,

		// Events and status of an AC-215.
		eGetEventsCommand = 0x8F,
		AnswerEvents = eGetEventsCommand,
		GET_ALL_EVENTS = eGetEventsCommand,

		// Log severity of an AC-825.
		LOG_SEVERITY = 0x90,
		GetTheLOGSeverity = LOG_SEVERITY,

		// HEX file version of an extension (first commit: 0x91).
		RESPONSE_VERSION = 0x91,
		GetHEXfileVersionsAC825Extensions = RESPONSE_VERSION,
		ANSWERFIRMWAREKEY = RESPONSE_VERSION,
		ReaderModeMessageReply = RESPONSE_VERSION,

		// Extension HEX block acknowledge (first commit: 0x92); also the client event of the extension programming state
		// (first commit: OnManualOperationState2 fires 0x92).
		PROGRAM_AC825_EXTENSION_RESPONSE = 0x92,
		DownloadHEXfileAC825Extensions = PROGRAM_AC825_EXTENSION_RESPONSE,
		ExtFirmwareStart = PROGRAM_AC825_EXTENSION_RESPONSE,
		CMD_FIRMWARE_EXTENSION_PROGRAM = PROGRAM_AC825_EXTENSION_RESPONSE,
		DOWNLOADHEXFILEEXT = PROGRAM_AC825_EXTENSION_RESPONSE,
		ANSWERHEXFILEEXT = PROGRAM_AC825_EXTENSION_RESPONSE,

		// Result of programming one extension (first commit: 0x93).
		PROGRAM_AC825_EXTENSION = 0x93,
		ExtFirmwareSecond = PROGRAM_AC825_EXTENSION,
		ACTIVATEFIRMWARELACK = PROGRAM_AC825_EXTENSION,

		// Events and status of an AC-825, acknowledged by ACTING_ACK.
		GetEvent = 0xA0,
		NONFILTEREDEVENTS = GetEvent,

		// Number of extensions, starts a full upload.
		FirmwareOptions = 0xA1,
		ACTIVATEBUSOUTLINE = FirmwareOptions,

		// End of an upload.
		FirmwareFinish = 0xA2,
		CURRENV14BUSCONFIGURATION = FirmwareFinish,

		// Log line of the panel.
		LogMessageFromPanel = 0xA3,
		LOGPROTOCOLMESSAGE = LogMessageFromPanel,

		// Extended clock frame.
		TimeExtended = 0xA4,

		// Client event: panel detected.
		AutoDetection = 0xB0,

		// Client event: panel or network status changed.
		DeviceStatusChanged = 0xB1,

		// Client event: panel enabled or type changed on a stopped network.
		ACK215 = 0xB2,
		COMMND_GET_PANEL_STATUS = ACK215,
		Network = ACK215,

		// Client event: access and pooling events.
		EventsUpdate = 0xB3,
		LogAccess = EventsUpdate,

		// Client event: new alarms and new events.
		AC_NewAlarms = 0xB4,
		AC_NewEvents = AC_NewAlarms,
		ACGetEvents = AC_NewAlarms,

		// Client event: camera recording.
		RECORDING = 0xB5,
		CMD_215_POOLING = RECORDING,

		// Client event: NVR recording.
		DAHUA_VIDEO_RECORD = 0xB6,
		Msg_CameraMonitoringStandalone = DAHUA_VIDEO_RECORD,

		// Client event: access event of a plate reader.
		CMD_PUSH_EVENT = 0xB7,

		// Client event of the other version.
		CMD_REMOVE_ACCESS_EMPLOYEE = 0xB8,

		// Client event: input, output, door or reader status changed (first commit: StatusEventCommand = 193).
		hSTATUS_CHANGE = 0xC1,
		CMD_215_GET_SYS_STATUS = hSTATUS_CHANGE,

		// Answer of RequestData.
		DataResponse = 0xC7,

		// Keep-alive and status of an AC-825 (first commit: 0x48, 0xD0 and 0xD1 are answered by 0xC9).
		KEEPALIVE = 0xC9,
		KeepAlive = KEEPALIVE,
		NFE_LOGREMOVED = KEEPALIVE,

		// Keep-alive request (KeepAliveMessage). First commit: ExtendedStatusQueryMessage, 0xD0 answered by 0xC9.
		KEEPALIVE_REQUEST = 0xD0,

		// Keep-alive acknowledge that answers a panel keep-alive (KeepAliveAckMessage); not logged when sent. First
		// commit: PanelStatusQueryMessage, 0xD1 answered by 0xC9, sent where this version sends KeepAliveAckMessage.
		KEEPALIVE_ACK = 0xD1,
		AC215KeepAlive = KEEPALIVE_ACK,
		CmdPing = KEEPALIVE_ACK,

		// Search new extensions (SearchExtensionManualMessage). First commit: TicketSettingsMessage, 0xD7 answered by
		// 0x80 on the base ticket.
		SEARCH_NEW_EXTENSIONS = 0xD7,

		// A bootloader answers a firmware request: the panel has no firmware, a firmware request is queued.
		BootloaderAnswerFirmwareVersion = 0xEA,
		ExtFirmwareWithSerialNoFirmware = BootloaderAnswerFirmwareVersion,
		ERR_NACK = BootloaderAnswerFirmwareVersion,
		NAK = BootloaderAnswerFirmwareVersion,

		// Firmware version.
		eUploadFirmwareCommand = 0xEB,
		rspPanelFirmwareVersion = eUploadFirmwareCommand,
		AnswerFirmwareVersion = eUploadFirmwareCommand,
		ExtFirmwareWithSerial = eUploadFirmwareCommand,
		CMD_ANSWER_VER = eUploadFirmwareCommand,
		UPLOAD_MAIN_STATUS = eUploadFirmwareCommand,
		CURRENTPANELCONFIG = eUploadFirmwareCommand,
		RequestFirmwareResponse = eUploadFirmwareCommand,

		// Download job: clear one card slot.
		DeleteIdCode = 0xF0,
		CMD_DELETE_SLOT_ID_When_USER_HAS_ID = DeleteIdCode,
		NDG_SET_CARD_BATCH_CONF = DeleteIdCode,
		DeleteOwner_Ext = DeleteIdCode,

		// Download job: clear one user slot.
		ClearUserSlot = 0xF1,
		CMD_DELETE_SLOT_USER_AND_ID = ClearUserSlot,
		NDG_DEL_EMPLOYEE_DATA = ClearUserSlot,
		USER_DELETE = ClearUserSlot,

		// Download job: clear many user slots.
		ClearUsersSlots = 0xF2,
		CMD_DELETE_USER_AND_ID_MASS = ClearUsersSlots,
		NDG_EMPLOYEE_BATCH_DEL = ClearUsersSlots,
		USER_MASS_DELETE = ClearUsersSlots,

		// Download job: many users, read in one go (first commit: SET_EXTENDED_EMPLOYEE_GROUP_PERMISSION_243, the same
		// case of the other version).
		DeleteUsersSlots = 0xF3,
		CMD_UPDATE_EMPLOYEE_MASS = DeleteUsersSlots,
		MIF_UsersFromDB = DeleteUsersSlots,
		SET_EXTENDED_EMPLOYEE_GROUP_PERMISSION_243 = DeleteUsersSlots,
		CMD_SET_EMPLOYEES = DeleteUsersSlots,
		D_CLEAR_USER = DeleteUsersSlots,
		USER_MASS_SENDING = DeleteUsersSlots,

		// Download job: many cards, read in one go (first commit: SET_CARD_PIN_244, the same case of the other version).
		UpdateIdCodes4 = 0xF4,
		CMD_UPDATE_PERSON_ID_MASS = UpdateIdCodes4,
		MIF_CodesFromDB = UpdateIdCodes4,
		SET_CARD_PIN_244 = UpdateIdCodes4,
		CMD_SET_CARDS = UpdateIdCodes4,
		NDG_DELETE_ALL_CARD = UpdateIdCodes4,
		CardDeleteMass = UpdateIdCodes4,

		// Download job: clear many card slots.
		DeleteIdCodes = 0xF5,
		CMD_DELETE_ONLY_SLOT_ID_Mass = DeleteIdCodes,
		NDG_CARD_BATCH_DEL = DeleteIdCodes,
		CardDeleteMassMinimal = DeleteIdCodes,

		// Download job queued for a replaced panel of a modem network; no network of this version builds a message for
		// it.
		SendAcrSchedule = 0xF6,
		GC215_PANEL_SET_TIME = SendAcrSchedule
	}
}
