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
		Disabled,
		Active,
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
		ErrorNotUsed
	}
}
