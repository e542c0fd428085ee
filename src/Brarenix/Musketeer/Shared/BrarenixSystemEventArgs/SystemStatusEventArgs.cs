using System;

namespace Brarenix.Musketeer.Shared.BrarenixSystemEventArgs
{
	/// <summary>
	/// The state of the whole system as the engine counts it: the downloads waiting, and how many
	/// networks, panels and HLX panels are in each status (indexed by the status value).
	/// </summary>
	[Serializable]
	public class SystemStatusEventArgs : EventArgs
	{
		public SystemStatusEventArgs(int downloads, int[] networks, int[] panels, int[] hlxPanels)
		{
			Downloads = downloads;
			Networks = networks;
			Panels = panels;
			HlxPanels = hlxPanels;
		}

		public int Downloads { get; private set; }

		public int[] Networks { get; private set; }

		public int[] Panels { get; private set; }

		public int[] HlxPanels { get; private set; }
	}
}
