using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// The state of a network, kept in BaseNetworkInfo.wStatus.
	/// </summary>
	[Serializable]
	public enum eNetworkStatus : byte
	{
		Normal,
		// Active is 1: the AC-825 network writes 1 for a connected network (Ac825Network.SetNetworkConnected).
		Active,
		Disabled,
		HasFail,
		WrongAddr,
		Listen,
		Disconnect,
		Disconnected,
		Connecting,
		Disconnecting,
		ConnectionError,
		Initializing,
		Started,
		Stopping,
		Stopped,

		/// <summary>
		/// Some enabled panels of the network failed (Error), or all of them (ErrorNotUsed).
		/// </summary>
		Error,
		ErrorNotUsed,

		/// <summary>
		/// The names the AC-825 network uses.
		/// </summary>
		Enabled = Active, NetworkStatusConnected = Active, NetworkStatusConnect = Connecting,
		NetworkStatusDisconnected = Disconnected, Failed = HasFail, Off = Stopped,
		/// <summary>
		/// The names the engine uses; the port conflicts are their own.
		/// </summary>
		ConnectionOpened = Active, ConnectionNotOpen = Disconnected, ErrorOpeningSocket = ConnectionError, NetworkDisabled = Disabled,
		PORT_ALREADY_IN_USE = ErrorNotUsed + 1, PORT_ALREADY_IN_USE_BY_OTHER_DEVICE
	}
}
