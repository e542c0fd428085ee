using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// The kind of a card code, which tells how it is packed for the panel.
	/// </summary>
	[Serializable]
	public enum eCardType
	{
		Causal,
		Wiegand26,
		Wiegand37,
		Prox,
		Fingerprint,
		LPStd
	}
}
