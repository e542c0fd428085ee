using System;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Shared.BrarenixSystemEventArgs
{
	/// <summary>
	/// An HLX panel acknowledged a command.
	/// </summary>
	[Serializable]
	public class HlxCommandResponseEventArgs : EventArgs
	{
		public HlxCommandResponseEventArgs(eHlxAcknowledgeResponse acknowledge, eHlxCommands command, int id)
		{
			Acknowledge = acknowledge;
			Command = command;
			ID = id;
		}

		public eHlxAcknowledgeResponse Acknowledge { get; private set; }

		/// <summary>
		/// The command acknowledged.
		/// </summary>
		public eHlxCommands Command { get; private set; }

		/// <summary>
		/// The HLX panel.
		/// </summary>
		public int ID { get; private set; }
	}
}
