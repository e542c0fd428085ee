namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// The state of a network's modem.
	/// </summary>
	public enum eModemStatus
	{
		StartInitializing,
		Initialized,
		InitalizationFailed,
		StartConnecting,
		Connected,
		ConnectFailed,
		StartDisconnecting,
		Disconnected,
		DisconnectFailed,
		Hangup,
		ResetModem
	}
}
