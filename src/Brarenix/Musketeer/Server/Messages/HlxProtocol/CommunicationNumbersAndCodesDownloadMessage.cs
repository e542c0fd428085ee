using System;
using System.Globalization;
using Brarenix.Musketeer.Shared.ACEntities;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
	/// <summary>
	/// Summary description for CommunicationNumbersAndCodesDownloadMessage.
	/// </summary>
	public sealed class CommunicationNumbersAndCodesDownloadMessage : BaseHlxMessage
	{
		/// <summary>
		/// Data is the first two auth code bytes, then the two central station phone numbers (16
		/// digits in 8 bytes each, from offset 2), the two account codes (4 digits in 2 bytes each,
		/// from offset 18) and the four private phone numbers (16 digits in 8 bytes each, from offset
		/// 22), 54 bytes in all. After the two auth code bytes this is the communication numbers and
		/// codes block the panel uploads.
		/// </summary>
		public CommunicationNumbersAndCodesDownloadMessage(int netid, byte[] authcode, AbstractHlxCommunicationInfo info) : base(netid, authcode)
		{
			this.Command = eHlxCommands.MSG_HLX_COMMUNICATIONDOWN;
			this.ExpectedResponse = eHlxCommands.ResponseFromPanelToManagementSoftware;
			base.Data = new byte[54];
			base.Data[0] = this.AuthCode[0];
			base.Data[1] = this.AuthCode[1];
			for (int i = 0; i < AbstractHlxCommunicationInfo.CENTRAL_STATIONS; i++)
			{
				this.WriteDialString(info.tCentralStationPhones[i] ?? string.Empty, 2 + (i * 8), 16);
				this.WriteDialString(info.tAccountCodes[i] ?? string.Empty, 18 + (i * 2), 4);
			}
			for (int i = 0; i < AbstractHlxCommunicationInfo.PRIVATE_PHONES; i++)
			{
				this.WriteDialString(info.tPrivatePhones[i] ?? string.Empty, 22 + (i * 8), 16);
			}
		}

		/// <summary>
		/// Packs dial digits two per byte. '*' and ',' become A, '#' becomes C, and F pads to
		/// length. For example, "12#" with length 4 gives 0x12, 0xCF before FlipNibbels.
		/// </summary>
		private void WriteDialString(string value, int offset, int length)
		{
			value = value.Replace('*', 'A').Replace(',', 'A').Replace('#', 'C').PadRight(length, 'F');
			for (int i = 0; i < length; i += 2)
			{
				base.Data[offset + (i >> 1)] = AbstractHlxPanelInfo.FlipNibbels(byte.Parse(value.Substring(i, 2), NumberStyles.HexNumber));
			}
		}
	}
}
