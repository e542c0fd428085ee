using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// An AC-215 panel.
	/// </summary>
	[Serializable]
	public class PanelInfo : BasePanelInfo
	{
		public bool bAnalog;
	}
}
