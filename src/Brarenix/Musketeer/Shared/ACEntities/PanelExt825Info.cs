using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// An extension of an AC-825 panel.
	/// </summary>
	[Serializable]
	public class PanelExt825Info : BasePanelInfo
	{

	}
}
