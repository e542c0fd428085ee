using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// Which modem of a modem network is initialised: the computer's or the panel's.
	/// </summary>
	[Serializable]
	public enum eNetworkModemCommand : byte
	{
		PCModem,
		LocalPanelModem
	}
}
