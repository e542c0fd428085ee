using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// What every network of panels keeps: how it is reached, whether it is used and its state.
	/// </summary>
	[Serializable]
	public class BaseNetworkInfo : BaseEntityInfo
	{
		/// <summary>
		/// How the network is reached.
		/// </summary>
		public eNetworkType wType;


		/// <summary>
		/// The network's state (eNetworkStatus).
		/// </summary>

		/// <summary>
		/// The address of a network reached over IP, one byte each.
		/// </summary>
		public byte wIp1;

		public byte wIp2;

		public byte wIp3;

		public byte wIp4;

		/// <summary>
		/// The port of a network reached over IP.
		/// </summary>
		public int iPort;

		/// <summary>
		/// The serial line of a network reached over RS232 or a modem.
		/// </summary>
		public int iComPort;

		/// <summary>
		/// The daylight-saving period of the network, or null.
		/// </summary>
		public NetworksDaylightInfo NetworkDaylight;

		/// <summary>
		/// Whether the network is of AC-825 panels.
		/// </summary>
		public bool Is825 => this is Ac825NetworkInfo;

		/// <summary>
		/// The network's address as text, "a.b.c.d".
		/// </summary>
		public string IPAddress()
		{
			return wIp1 + "." + wIp2 + "." + wIp3 + "." + wIp4;
		}

		/// <summary>
		/// Whether the network is reached over a serial line of this computer.
		/// </summary>
		public bool IsSerial()
		{
			return wType == eNetworkType.RS232 || wType == eNetworkType.Modem;
		}

		/// <summary>
		/// Whether the network is kept from the lists of clients (GetNetworks).
		/// </summary>
		public bool bHidden;

		/// <summary>
		/// When a dial-up network last connected; NOT_CONNECTED while it is not connected.
		/// </summary>
		public DateTime dtConnected = NOT_CONNECTED;
		public static readonly DateTime NOT_CONNECTED = DateTime.MinValue;
	}
}
