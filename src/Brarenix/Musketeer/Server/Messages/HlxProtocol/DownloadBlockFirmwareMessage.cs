using Brarenix.Musketeer.Shared.ACEntities;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
	/// <summary>
	/// Summary description for DownloadBlockFirmwareMessage.
	/// </summary>
	public sealed class DownloadBlockFirmwareMessage : BaseHlxMessage
	{
		/// <summary>
		/// Same layout as DownloadBlockFileMessage: the block number as a big-endian 16-bit value,
		/// then the raw block bytes, with no auth code. The panel answers each block with an
		/// acknowledge, or with a negative acknowledge naming the block to send again.
		/// </summary>
		public DownloadBlockFirmwareMessage(int netid, byte[] authcode, HlxDownloadBlockInfo info) : base(netid, authcode)
		{
			this.Command = eHlxCommands.MSG_HLXDOWNLOADBLOCKFIRMWARE;
			this.ExpectedResponse = eHlxCommands.ResponseFromPanelToManagementSoftware;
			base.Data = new byte[info.fwdata.Length + 2];
			base.Data[0] = (byte)((info.iBlockNumber >> 8) & 0xFF);
			base.Data[1] = (byte)(info.iBlockNumber & 0xFF);
			for (int i = 0; i < info.fwdata.Length; i++)
			{
				base.Data[i + 2] = info.fwdata[i];
			}
		}
	}
}
