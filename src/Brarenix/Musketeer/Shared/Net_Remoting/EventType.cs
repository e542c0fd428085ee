namespace Brarenix.Musketeer.Shared.Net_Remoting
{
	/// <summary>
	/// The kind of event a RemotingMessage carries to the clients.
	/// </summary>
	public enum EventType
	{
		AccessEvent,
		Alarm,
		PanelStatus,
		NetworkStatus,
		InputStatus,
		OutputStatus,
		DoorStatus,
		ReaderStatus,
		Pooling,
		DeviceEvent,
		AlarmsUpdated,
		AntipassUpdated,
		ServerStatus,
		EntitiesChanged,
		DBEvent,
		WatchdogMessage,
		LanguageChanged,
		SystemEvent,
		ModemCommandStatus,
		EmailMessage,
		ImportOldDBStatus
	}
}
