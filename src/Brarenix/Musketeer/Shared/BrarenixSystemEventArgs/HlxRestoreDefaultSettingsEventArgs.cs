using System;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Shared.BrarenixSystemEventArgs
{
	/// <summary>
	/// An HLX panel is to be restored to its defaults.
	/// </summary>
	[Serializable]
	public class HlxRestoreDefaultSettingsEventArgs : EventArgs
	{
		public HlxRestoreDefaultSettingsEventArgs(int id, Brarenix.Musketeer.Server.eHlxDefault defaultMode)
		{
			ID = id;
			DefaultMode = defaultMode;
		}

		/// <summary>
		/// The HLX panel.
		/// </summary>
		public int ID { get; private set; }

		/// <summary>
		/// What to restore.
		/// </summary>
		public Brarenix.Musketeer.Server.eHlxDefault DefaultMode { get; private set; }
	}
}
