using System;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Shared.BrarenixSystemEventArgs
{
	/// <summary>
	/// An HLX panel's settings are to be updated.
	/// </summary>
	[Serializable]
	public class HlxUpdateEventArgs : EventArgs
	{
		public HlxUpdateEventArgs(AbstractHlxPanelInfo hlx, eHlxActions[] actions)
		{
			Hlx = hlx;
			Actions = actions;
		}

		/// <summary>
		/// The HLX panel, with the settings to send.
		/// </summary>
		public AbstractHlxPanelInfo Hlx { get; private set; }

		/// <summary>
		/// The blocks of settings to send.
		/// </summary>
		public eHlxActions[] Actions { get; private set; }
	}
}
