// Stand-in for the shared resource library (Brarenix.Musketeer.Shared.SharedResources): the
// product's translated texts are resources that are not part of the project. Each text is a
// token, the resource's own name, never the text itself.
namespace Brarenix.Musketeer.Shared.SharedResources.Resources
{
	public static class Strings
	{
		public static string StrExtensionAddress { get { return "StrExtensionAddress"; } }
		public static string strAccessGroup { get { return "strAccessGroup"; } }
		public static string strAlarm { get { return "strAlarm"; } }
		public static string strAntipassbackForgiveManually { get { return "strAntipassbackForgiveManually"; } }
		public static string strAxtraxNg { get { return "strAxtraxNg"; } }
		public static string strCarParking { get { return "strCarParking"; } }
		public static string strCard { get { return "strCard"; } }
		public static string strCommunicationProblems { get { return "strCommunicationProblems"; } }
		public static string strCommunication_was_established { get { return "strCommunication_was_established"; } }
		public static string strComplete { get { return "strComplete"; } }
		public static string strDatabase_upgraded_successfully_from { get { return "strDatabase_upgraded_successfully_from"; } }
		public static string strDate { get { return "strDate"; } }
		public static string strDeleteUser { get { return "strDeleteUser"; } }
		public static string strDepartment { get { return "strDepartment"; } }
		public static string strDescription { get { return "strDescription"; } }
		public static string strDestination { get { return "strDestination"; } }
		public static string strDisabled { get { return "strDisabled"; } }
		public static string strDisconnect { get { return "strDisconnect"; } }
		public static string strDoor { get { return "strDoor"; } }
		public static string strDownload { get { return "strDownload"; } }
		public static string strDownload_HEX_file { get { return "strDownload_HEX_file"; } }
		public static string strDownload_HEX_file_failed { get { return "strDownload_HEX_file_failed"; } }
		public static string strDownload_new_panel { get { return "strDownload_new_panel"; } }
		public static string strDownloading { get { return "strDownloading"; } }
		public static string strError { get { return "strError"; } }
		public static string strEvent { get { return "strEvent"; } }
		public static string strEventDesc { get { return "strEventDesc"; } }
		public static string strFailed { get { return "strFailed"; } }
		public static string strFinish { get { return "strFinish"; } }
		public static string strFireInputAlarm { get { return "strFireInputAlarm"; } }
		public static string strFirmware { get { return "strFirmware"; } }
		public static string strFirmware_update { get { return "strFirmware_update"; } }
		public static string strFirstName { get { return "strFirstName"; } }
		public static string strGlobalAntipassback { get { return "strGlobalAntipassback"; } }
		public static string strHASPInserted { get { return "strHASPInserted"; } }
		public static string strHolidays { get { return "strHolidays"; } }
		public static string strID { get { return "strID"; } }
		public static string strInactive { get { return "strInactive"; } }
		public static string strInitializationFailed { get { return "strInitializationFailed"; } }
		public static string strInput { get { return "strInput"; } }
		public static string strInputGroups { get { return "strInputGroups"; } }
		public static string strInputManual { get { return "strInputManual"; } }
		public static string strInputs { get { return "strInputs"; } }
		public static string strInvalidData { get { return "strInvalidData"; } }
		public static string strInvalidEventSource_received { get { return "strInvalidEventSource_received"; } }
		public static string strInvalidEventType_received { get { return "strInvalidEventType_received"; } }
		public static string strInvalidFirmware { get { return "strInvalidFirmware"; } }
		public static string strInvalidHardwareType_received { get { return "strInvalidHardwareType_received"; } }
		public static string strInvalidRealTimeClock { get { return "strInvalidRealTimeClock"; } }
		public static string strInvalid_Date_or_Time_of_the_event { get { return "strInvalid_Date_or_Time_of_the_event"; } }
		public static string strInvalid_Event_Number_received { get { return "strInvalid_Event_Number_received"; } }
		public static string strLastName { get { return "strLastName"; } }
		public static string strLicenseKeyNotInserted { get { return "strLicenseKeyNotInserted"; } }
		public static string strLicenseReader { get { return "strLicenseReader"; } }
		public static string strLinks { get { return "strLinks"; } }
		public static string strLocation { get { return "strLocation"; } }
		public static string strManualOperation { get { return "strManualOperation"; } }
		public static string strNetwork { get { return "strNetwork"; } }
		public static string strNoFirmware { get { return "strNoFirmware"; } }
		public static string strNotImplemented { get { return "strNotImplemented"; } }
		public static string strNotResponding { get { return "strNotResponding"; } }
		public static string strOldFirmware { get { return "strOldFirmware"; } }
		public static string strOpen_all_Outputs_of_selected_Output_group { get { return "strOpen_all_Outputs_of_selected_Output_group"; } }
		public static string strOutput { get { return "strOutput"; } }
		public static string strOutputGroups { get { return "strOutputGroups"; } }
		public static string strPINCode { get { return "strPINCode"; } }
		public static string strPanel { get { return "strPanel"; } }
		public static string strPanelDisabled { get { return "strPanelDisabled"; } }
		public static string strPanelEventFilter { get { return "strPanelEventFilter"; } }
		public static string strPanel_type_is { get { return "strPanel_type_is"; } }
		public static string strPassword { get { return "strPassword"; } }
		public static string strReader { get { return "strReader"; } }
		public static string strReaderManual { get { return "strReaderManual"; } }
		public static string strResetPanelManual { get { return "strResetPanelManual"; } }
		public static string strReupload_all_events_from_panel_memory { get { return "strReupload_all_events_from_panel_memory"; } }
		public static string strSD_Card_does_NOT_exist { get { return "strSD_Card_does_NOT_exist"; } }
		public static string strSave_current_snapshot { get { return "strSave_current_snapshot"; } }
		public static string strSendLogMessage { get { return "strSendLogMessage"; } }
		public static string strServer { get { return "strServer"; } }
		public static string strSounderManual { get { return "strSounderManual"; } }
		public static string strSource { get { return "strSource"; } }
		public static string strStart { get { return "strStart"; } }
		public static string strStarted { get { return "strStarted"; } }
		public static string strSucceed { get { return "strSucceed"; } }
		public static string strTimeZone { get { return "strTimeZone"; } }
		public static string strTry_again { get { return "strTry_again"; } }
		public static string strUnknown { get { return "strUnknown"; } }
		public static string strUpgradeFirmware { get { return "strUpgradeFirmware"; } }
		public static string strUser { get { return "strUser"; } }
		public static string strUserCounter { get { return "strUserCounter"; } }
		public static string strUserDetails { get { return "strUserDetails"; } }
		public static string strUserIDUnknownInDatabase { get { return "strUserIDUnknownInDatabase"; } }
		public static string strUserSlotUnknownInDatabase { get { return "strUserSlotUnknownInDatabase"; } }
		public static string strViTraxServer { get { return "strViTraxServer"; } }
		public static string strWrongCode { get { return "strWrongCode"; } }
		public static string strWrongConfiguration { get { return "strWrongConfiguration"; } }
		public static string strWrong_bootloader { get { return "strWrong_bootloader"; } }
		public static string strWrong_value_is { get { return "strWrong_value_is"; } }
		public static string strYou_must_to_turn_off_before_the_pressing_of_theOKand_turn_on_after_the_pressing { get { return "strYou_must_to_turn_off_before_the_pressing_of_theOKand_turn_on_after_the_pressing"; } }

		/// <summary>
		/// The English text of a resource by its name: its token, the name.
		/// </summary>
		public static string GetEngByName(string name)
		{
			return name;
		}
	}

	public static class EventStrings
	{
		public static string strAccessDenied { get { return "strAccessDenied"; } }
		public static string strAccessGranted { get { return "strAccessGranted"; } }
		public static string strPage_address { get { return "strPage_address"; } }
		public static string strErrorID { get { return "strErrorID"; } }
	}

	public static class ErrorMessagesStrings
	{
		public static string errInvaldData { get { return "errInvaldData"; } }
		public static string strPanel_configuration_mismatch { get { return "strPanel_configuration_mismatch"; } }
		public static string strPanel_configuration_does_not_match_the_database_configuration { get { return "strPanel_configuration_does_not_match_the_database_configuration"; } }
		public static string strProgrammingFailed { get { return "strProgrammingFailed"; } }
		public static string strPanel_Server_Enforce_Open { get { return "strPanel_Server_Enforce_Open"; } }
		public static string strSD_failure { get { return "strSD_failure"; } }

		/// <summary>
		/// The English text of a resource by its name: its token, the name.
		/// </summary>
		public static string GetEngByName(string name)
		{
			return name;
		}
	}
}

namespace Brarenix.Musketeer.Shared.SharedResources
{
	/// <summary>
	/// The translated names of the values of an enum, from the resource library's XML list named
	/// listName. Stand-in: a value's name is its token, the list's name and the value.
	/// </summary>
	public sealed class XmlEnumerator
	{
		private readonly string listName;

		public XmlEnumerator(string listName)
		{
			this.listName = listName;
		}

		public string ValueByEnum(int value)
		{
			return listName + "." + value;
		}
	}
}
