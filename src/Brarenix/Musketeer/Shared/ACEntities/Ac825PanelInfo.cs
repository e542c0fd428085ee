using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// An AC-825 panel, the main panel of its network.
	/// </summary>
	[Serializable]
	public class Ac825PanelInfo : BasePanelInfo
	{
		/// <summary>
		/// The address of the main panel of an AC-825 network; its extensions follow it.
		/// </summary>
		public const int IdHardware825 = 1;
	}
}
