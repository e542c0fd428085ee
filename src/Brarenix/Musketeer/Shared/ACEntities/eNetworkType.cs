using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// How the server reaches a network of panels (BaseNetworkInfo.wType).
	/// </summary>
	[Serializable]
	public enum eNetworkType : byte
	{
		/// <summary>
		/// A TCP/IP converter at an address and port.
		/// </summary>
		SIP = 1,

		/// <summary>
		/// A serial line of this computer.
		/// </summary>
		RS232,

		/// <summary>
		/// A modem on a serial line of this computer.
		/// </summary>
		Modem,

		/// <summary>
		/// A wireless converter at an address and port.
		/// </summary>
		Wlan,

		/// <summary>
		/// A video network at an address and port.
		/// </summary>
		ACVISION,

		/// <summary>
		/// A licence-plate reader network at an address and port.
		/// </summary>
		LPR
	}
}
