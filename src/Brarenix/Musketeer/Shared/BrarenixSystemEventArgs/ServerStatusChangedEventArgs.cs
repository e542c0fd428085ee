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

		public ServerStatusChangedEventArgs(eServerStatus status) : this(status, default(eWathcdogMessageType))
		{
		}

		/// <summary>
		/// A status about a database action (NEW_DBACTION: the action that starts).
		/// </summary>
		public ServerStatusChangedEventArgs(eServerStatus status, eDataBaseAction dbWork) : this(status, dbWork, default(eWathcdogMessageType))
		{
		}

		public ServerStatusChangedEventArgs(eServerStatus status, eDataBaseAction dbWork, eWathcdogMessageType messageType) : this(status, messageType)
		{
			DbWork = dbWork;
		}

		public eServerStatus Status { get; private set; }

		/// <summary>
		/// The status, as the engine reads it.
		/// </summary>
		public eServerStatus ServerStatus => Status;

		/// <summary>
		/// The database action the status is about.
		/// </summary>
		public eDataBaseAction DbWork { get; private set; }

		/// <summary>
		/// The watchdog message that goes with the status, None or Undefined when there is none.
		/// </summary>
		public eWathcdogMessageType MessageType { get; private set; }
	}
}
