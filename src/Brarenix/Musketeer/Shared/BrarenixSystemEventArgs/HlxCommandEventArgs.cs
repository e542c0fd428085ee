using System;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Shared.BrarenixSystemEventArgs
{
	/// <summary>
	/// A command to an HLX panel.
	/// </summary>
	[Serializable]
	public class HlxCommandEventArgs : EventArgs
	{
		public HlxCommandEventArgs(eHlxCommands command, int id)
		{
			Command = command;
			ID = id;
		}

		public eHlxCommands Command { get; private set; }

		/// <summary>
		/// The HLX panel.
		/// </summary>
		public int ID { get; private set; }
	}
}
