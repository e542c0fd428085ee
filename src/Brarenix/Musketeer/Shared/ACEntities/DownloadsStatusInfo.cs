using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// How many downloads and firmware blocks wait for one panel.
	/// </summary>
	[Serializable]
	public class DownloadsStatusInfo
	{
		public int NetworkId;
		public int PanelId;
		public long Downloads;
		public long Failed;
		public long Upgrades;
		public ePanelStatus Status;
	}
}
