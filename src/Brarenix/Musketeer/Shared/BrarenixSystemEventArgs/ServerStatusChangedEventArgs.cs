using System;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Shared.BrarenixSystemEventArgs
{
	/// <summary>
	/// The server's database status changed.
	/// </summary>
	[Serializable]
	public class ServerStatusChangedEventArgs : EventArgs
	{
		public ServerStatusChangedEventArgs(eServerStatus status, eWathcdogMessageType messageType)
		{
			Status = status;
			MessageType = messageType;
		}

		public eServerStatus Status { get; private set; }

		/// <summary>
		/// The watchdog message that goes with the status, None or Undefined when there is none.
		/// </summary>
		public eWathcdogMessageType MessageType { get; private set; }
	}
}
