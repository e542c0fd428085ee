using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// The kind of a manual operation of a panel (ManualOperaionInfo.ManualType).
	/// </summary>
	[Serializable]
	public enum eManual
	{
		/// <summary>
		/// Erase every user and card of the panel.
		/// </summary>
		FORMAT_ALL
	}
}
