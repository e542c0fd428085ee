using System;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Shared.BrarenixSystemEventArgs
{
	/// <summary>
	/// A request to an HLX panel.
	/// </summary>
	[Serializable]
	public class HlxRequestEventArgs : EventArgs
	{
		public HlxRequestEventArgs(int hlxid, eHlxActions[] actions)
		{
			HlxId = hlxid;
			Actions = actions;
		}

		/// <summary>
		/// The HLX panel asked.
		/// </summary>
		public int HlxId { get; private set; }

		/// <summary>
		/// The blocks to ask it for.
		/// </summary>
		public eHlxActions[] Actions { get; private set; }
	}
}
