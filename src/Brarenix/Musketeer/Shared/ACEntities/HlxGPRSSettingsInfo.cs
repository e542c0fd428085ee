using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// How an HLX panel reports over its GPRS modem: the server it connects to and the access point it uses.
	/// </summary>
	[Serializable]
	public class HlxGPRSSettingsInfo : BaseEntityInfo
	{
		public bool bEnabled;

		/// <summary>
		/// The server's IPv4 address, four bytes, most significant first.
		/// </summary>
		public byte[] wServerIp = new byte[4];

		/// <summary>
		/// The server's TCP port, 0 to 65535.
		/// </summary>
		public int iServerPort;

		/// <summary>
		/// The access point name; the panel keeps 16 characters of it.
		/// </summary>
		public string tAPN = string.Empty;

		/// <summary>
		/// The access point's user name; the panel keeps 16 characters of it.
		/// </summary>
		public string tUser = string.Empty;

		/// <summary>
		/// The access point's password; the panel keeps 16 characters of it.
		/// </summary>
		public string tPassword = string.Empty;
	}
}
