using System;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Shared.BrarenixSystemEventArgs
{
	/// <summary>
	/// A watchdog message: something about the database that the operator must know.
	/// </summary>
	[Serializable]
	public class WatchdogMessageEventArgs : EventArgs
	{
		public WatchdogMessageEventArgs(eWathcdogMessageType messageType)
		{
			MessageType = messageType;
		}

		public eWathcdogMessageType MessageType { get; private set; }
	}
}
