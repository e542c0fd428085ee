/*
 * Builds the message that carries one data block of a file download: the first two bytes hold the
 * block number, high byte first, followed by the block's bytes. The panel is expected to answer
 * with the download-files response.
 */
namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
	using Shared.ACEntities;

	/// <summary>
	/// Download data to firmware.
	/// </summary>
	internal sealed class DownloadBlockFileMessage : BaseHlxMessage
	{
		internal DownloadBlockFileMessage(int netid, byte[] authcode, HlxDownloadBlockInfo info) : base(netid, authcode)
		{
			Command = eHlxCommands.MSG_HLXDOWNLOADBLOCKFILE;
			ExpectedResponse = eHlxCommands.MSG_HLX_DOWN_FILES_RESP;
			Data = new byte[info.fwdata.Length + 2];
			// Only the low 16 bits of the block number are sent, so Data is always two bytes
			// longer than fwdata. For example, block 300 is written as 0x01 then 0x2C.
			Data[0] = (byte)((info.iBlockNumber >> 8) & 0xFF);
			Data[1] = (byte)(info.iBlockNumber & 0xFF);
			for (var i = 0; i < info.fwdata.Length; i++)
			{
				Data[i + 2] = info.fwdata[i];
			}
		}
	}
}
