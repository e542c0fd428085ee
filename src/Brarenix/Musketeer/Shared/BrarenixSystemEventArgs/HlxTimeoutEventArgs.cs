using System;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Shared.BrarenixSystemEventArgs
{
	/// <summary>
	/// An HLX command got no answer after all its tries: the command and the HLX network.
	/// </summary>
	[Serializable]
	public class HlxTimeoutEventArgs : EventArgs
	{
		public HlxTimeoutEventArgs(eHlxCommands command, int networkId)
		{
			Command = command;
			NetworkId = networkId;
		}

		public eHlxCommands Command { get; private set; }

		public int NetworkId { get; private set; }
	}
}
