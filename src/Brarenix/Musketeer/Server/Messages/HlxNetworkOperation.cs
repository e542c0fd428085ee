namespace Brarenix.Musketeer.Server.Messages
{
    /// <summary>
    /// Network operations of type Hlx
    /// </summary>
    internal enum HlxNetworkOperation
    {
        /// <summary>
        /// Acknowledge message received
        /// </summary>
        AcknowledgeReceived,
        /// <summary>
        /// Automation configuration message received
        /// </summary>
        AutomationConfigurationReceived,
        /// <summary>
        /// Automation key option message received
        /// </summary>
        AutomationKeyOptionReceived,
        /// <summary>
        /// Enrolling message received
        /// </summary>
        EnrollingReceived,
        /// <summary>
        /// Erase ended message received
        /// </summary>
        EraseEndedReceived,
        /// <summary>
        /// Global communication settings message received
        /// </summary>
        GlobalCommunicationSettingsReceived,
        /// <summary>
        /// GPRS settings message received
        /// </summary>
        GPRSSettingsReceived,
        /// <summary>
        /// Installer code message received
        /// </summary>
        InstallerCodeReceived,
        /// <summary>
        /// Messages configuration message received
        /// </summary>
        MessagesConfigurationReceived,
        /// <summary>
        /// Panel information received
        /// </summary>
        PanelInformationReceived,
        /// <summary>
        /// RSSI changed
        /// </summary>
        RSSIReceived,
        /// <summary>
        /// Search status changed
        /// </summary>
        SearchStatusChanged,
        /// <summary>
        /// Status changed
        /// </summary>
        StatusChanged,
        /// <summary>
        /// System status message received
        /// </summary>
        SystemStatusReceived,
        /// <summary>
        /// Wrong block received
        /// </summary>
        WrongBlockReceived,
        /// <summary>
        /// Wrong date received
        /// </summary>
        WrongDateReceived,
        /// <summary>
        /// Zone information received
        /// </summary>
        ZoneInformationReceived,
        /// <summary>
        /// Timeout Now for a session
        /// </summary>
        TimeoutNow,
        /// <summary>
        /// Communication numbers and codes message received
        /// </summary>
        CommunicationNumbersAndCodesReceived,
        /// <summary>
        /// Security configuration message received from panel
        /// </summary>
        SecurityConfigurationReceived,
        /// <summary>
        /// The hlx linked message was completed
        /// </summary>
        LinkedMessageFinished,
        /// <summary>
        /// New events
        /// </summary>
        EventsReceived,
        /// <summary>
        /// Download stasuts have changed 
        /// </summary>
        DownloadStatusChanged,
        /// <summary>
        /// The panel that is connected is of a different type that the one configured
        /// </summary>
        WrongTypeDetected,
        /// <summary>
        /// Keep alive status received
        /// </summary>
        KeepAliveStatusReceived,
        /// <summary>
        /// System bypass status received
        /// </summary>
        SystemBypassStatusReceived
    }
}
