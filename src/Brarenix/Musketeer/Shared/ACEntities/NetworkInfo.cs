using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// A network of AC-215 panels.
	/// </summary>
	[Serializable]
	public class NetworkInfo : BaseNetworkInfo
	{
		/// <summary>
		/// The camera whose video network this is, or 0.
		/// </summary>
		public int IdCamera;

		/// <summary>
		/// The serial line's speed in baud (RS232 and modem networks).
		/// </summary>
		public int iSpeed = 9600;

		/// <summary>
		/// The password the panels of the network answer a challenge with.
		/// </summary>
		public string tPassword = string.Empty;

		/// <summary>
		/// Modem networks: the time zone in which the network is dialled, and when to hang up
		/// (0: when that time zone ends; 1: after some polls without events).
		/// </summary>
		public int wTimeZone;

		public byte wModDisc;

		/// <summary>
		/// Modem networks: the dial command and the number dialled.
		/// </summary>
		public string tNetModDialStr = string.Empty;

		public string tNumPCModem = string.Empty;

		/// <summary>
		/// Modem networks: which modem is initialised, its init string, and its rings before answer
		/// (wModRetr for the computer's modem, wNetRetr for the panel's).
		/// </summary>
		public eNetworkModemCommand eModemCommand;

		public string tInitStrPC = string.Empty;

		public string tInitStrPanel = string.Empty;

		public byte wModRetr;

		public byte wNetRetr;

		/// <summary>
		/// Whether the network is reached through a modem.
		/// </summary>
		public bool IsModemNetwork => wType == eNetworkType.Modem;

		/// <summary>
		/// The id of the network the server dials a panel through for a phone call of its own; the
		/// database never gives it to a network.
		/// </summary>
		public const int PHONE_NETWORK = -1;
	}
}
