using System;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Shared.BrarenixSystemEventArgs
{
	/// <summary>
	/// A chain of HLX messages (a full upload, download, firmware upgrade) ended.
	/// </summary>
	[Serializable]
	public class HlxLinkedMessageFinishedEventArgs : EventArgs
	{
		public HlxLinkedMessageFinishedEventArgs(eHlxCommands command, AbstractHlxPanelInfo panel, bool success)
		{
			Command = command;
			Panel = panel;
			Success = success;
		}

		public eHlxCommands Command { get; private set; }

		/// <summary>
		/// A copy of the panel.
		/// </summary>
		public AbstractHlxPanelInfo Panel { get; private set; }

		/// <summary>
		/// False when a part of the chain got no answer or expired.
		/// </summary>
		public bool Success { get; private set; }
	}
}
