using Brarenix.Musketeer.Shared.ACEntities;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;


namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
	/// <summary>
	/// Summary description for ChangeBoudrateMessage.
	/// </summary>
	public sealed class ChangeBoudrateMessage : BaseHlxMessage
	{
		/// <summary>
		/// Data is the first two auth code bytes, the network type, then the baud rate as a
		/// big-endian 32-bit value, e.g. 9600 gives 0x00 0x00 0x25 0x80. The properties keep both
		/// values, so the port can be reopened at the new speed once the panel has answered.
		/// </summary>
		public ChangeBoudrateMessage(int netid, byte[] authcode, eHlxNetworkType nettype, int baudrate) : base(netid, authcode)
		{
			this.Command = eHlxCommands.MSG_HLX_CHANGEBAUDRATE;
			this.ExpectedResponse = eHlxCommands.ResponseFromPanelToManagementSoftware;
			this.NetType = nettype;
			this.Baudrate = baudrate;
			base.Data = new byte[7];
			base.Data[0] = this.AuthCode[0];
			base.Data[1] = this.AuthCode[1];
			base.Data[2] = (byte)nettype;
			base.Data[3] = (byte)((baudrate >> 24) & 0xFF);
			base.Data[4] = (byte)((baudrate >> 16) & 0xFF);
			base.Data[5] = (byte)((baudrate >> 8) & 0xFF);
			base.Data[6] = (byte)(baudrate & 0xFF);
		}

		/// <summary>
		/// Network type and baud rate, both set only from inside this class.
		/// </summary>
		public eHlxNetworkType NetType
		{
			get;
			private set;
		}

		public int Baudrate
		{
			get;
			private set;
		}
	}
}
