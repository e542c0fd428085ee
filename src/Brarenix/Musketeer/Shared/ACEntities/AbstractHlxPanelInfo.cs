using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// What both HLX panel models keep: the codes every message carries, the owner's details and the configuration
	/// blocks common to both.
	/// </summary>
	[Serializable]
	public partial class AbstractHlxPanelInfo : BasePanelInfo
	{
		/// <summary>
		/// The authorization code; its two bytes open the data of every message sent to the panel.
		/// </summary>
		public byte[] AuthCode = new byte[2];

		/// <summary>
		/// The installer code, two bytes as the panel keeps it.
		/// </summary>
		public byte[] InstallerCode = new byte[2];

		public string tOwnerName = string.Empty;

		public string tOwnerPhone = string.Empty;

		public string tOwnerMobile = string.Empty;

		public string tOwnerAddress = string.Empty;

		public eHlxDateFormat eDateFormat;

		public eHlxTimeFormat eTimeFormat;

		public HlxAutomationSettingsInfo autoSettingsInfo = new HlxAutomationSettingsInfo();

		public HlxMessageInfo messageInfo = new HlxMessageInfo();

		/// <summary>
		/// Swaps the two nibbles of a byte, e.g. 0x12 becomes 0x21: the panel keeps the first of two dial digits in
		/// the low nibble.
		/// </summary>
		public static byte FlipNibbels(byte value)
		{
			return (byte)((value << 4) | (value >> 4));
		}

		/// <summary>
		/// The model of the panel as it reports itself (PanelInformation).
		/// </summary>
		public eHLXPanelType eHLXPanelType;

		/// <summary>
		/// The reason the panel gave for an answer other than ACK, as the message details show it.
		/// </summary>
		public string HlxAcknowledgeResponse(eHlxAcknowledgeResponse response)
		{
			return response.ToString();
		}
	}
}
