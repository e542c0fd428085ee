using System;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Shared.BrarenixSystemEventArgs
{
	/// <summary>
	/// The zone bypass state of an HLX panel.
	/// </summary>
	[Serializable]
	public class HlxSystemBypassStatusReceivedEventArgs : EventArgs
	{
		public HlxSystemBypassStatusReceivedEventArgs(SystemBypassInfo info, AbstractHlxPanelInfo panel)
		{
			Info = info;
			Panel = panel;
		}

		public SystemBypassInfo Info { get; private set; }

		public AbstractHlxPanelInfo Panel { get; private set; }
	}
}
