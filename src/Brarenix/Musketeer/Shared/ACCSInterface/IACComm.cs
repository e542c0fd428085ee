using System.ServiceModel;

namespace Brarenix.Musketeer.Shared.ACCSInterface
{
	/// <summary>
	/// The whole client contract of the server's database facade: every contract that holds facade
	/// methods, and the AC-825 log level (IPanelLogSeverity). WCFCommService serves it on one
	/// endpoint, so that a client of any one of these contracts calls that endpoint (each operation
	/// keeps its own contract's action).
	/// </summary>
	[ServiceContract]
	public interface IACComm :
		IAccReaderTZ, IAccessArea, IAccessGrp, IAlarm, IBackup, ICameraOptions, ICameraSnapshots, ICameraViTrax, ICardAutomations, ICardClubDesign, ICardDesignField, ICards, IColor, ICompanyDetails, IDepartment, IDoorWarning, IDoors, IDownload, IEmployeeUserField, IEmployees, IEvent, IEventFilter, IExtraAction, IGeneralCComm, IGlobalAp, IHLXACLink, IHLXACLinkVideoPopup, IHLXDoorRemoteActivation, IHLXReaderRemoteActivation, IHikVisionCamera, IHikVisionServer, IHlxAutoArming, IHlxAutomationSettings, IHlxCentralStation, IHlxCommunication, IHlxDelays, IHlxEnrollment, IHlxEvent, IHlxExtendedOption, IHlxGeneralSecurity, IHlxPanel, IHoliday, IInput, IInputGroup, IInputPanel, IInterlink, ILPROutput, ILinkAlarmPC, ILinksPanel, IMessage, INetworks, INetworksDaylight, IOperator, IOutput, IOutputGroup, IOutputPanel, IPanelFilter, IPanelLogSeverity, IPanels, IReaderAccess, IReaderFormat, IReaderFormatRules, IReaderRuleData, IReaders, IRun, ISite, ISlot, IStatusMap, ITABreak, ITADetails, ITAEvents, ITAPayment, ITAPreview, ITAReaders, ITAReport, ITASchedule, ITATimegroup, ITimeKeeper, ITimeZone, IUserCardAndCardGroup, IUserFieldList, IUserGroupCarParking, IUserStatus, IVehicle, IVehicleManufactor, IViTraxServer
	{
	}
}
