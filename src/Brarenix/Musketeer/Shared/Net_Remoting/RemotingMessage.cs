using System;

namespace Brarenix.Musketeer.Shared.Net_Remoting
{
	/// <summary>
	/// One event as the server pushes it to its registered clients: its kind, its arguments and
	/// when it was fired.
	/// </summary>
	[Serializable]
	public sealed class RemotingMessage
	{
		public RemotingMessage(EventType eventType, EventArgs args)
		{
			EventType = eventType;
			Args = args;
			TimeStamp = DateTime.Now;
		}

		public EventType EventType { get; private set; }

		public EventArgs Args { get; private set; }

		public DateTime TimeStamp { get; private set; }
	}
}
