using System;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Shared.BrarenixSystemEventArgs
{
	/// <summary>
	/// An HLX panel refused a block and asked for another (negative acknowledge).
	/// </summary>
	[Serializable]
	public class HlxWrongNumberEventArgs : EventArgs
	{
		public HlxWrongNumberEventArgs(int number, eHlxCommands command, int id)
		{
			Number = number;
			Command = command;
			ID = id;
		}

		/// <summary>
		/// The block the panel asked for.
		/// </summary>
		public int Number { get; private set; }

		/// <summary>
		/// The command refused.
		/// </summary>
		public eHlxCommands Command { get; private set; }

		public int ID { get; private set; }

		/// <summary>
		/// The block the panel asked for (Number).
		/// </summary>
		public int BlockNumber { get { return Number; } }
	}
}
