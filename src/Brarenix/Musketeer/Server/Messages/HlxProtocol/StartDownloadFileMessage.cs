/*
 * Builds the message that opens a file download. It carries the first two auth code bytes, the
 * block size, the block count and the file number, and expects the download-files response.
 */
namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
	using Shared.ACEntities;

	/// <summary>
	/// Start to download new file.
	/// </summary>
	internal sealed class StartDownloadFileMessage : BaseHlxMessage
	{
		internal StartDownloadFileMessage(int netid, byte[] authcode, byte blocklen, int lastblock, byte filenum) : base(netid, authcode)
		{
			Command = eHlxCommands.MSG_HLX_DOWN_FILES;
			ExpectedResponse = eHlxCommands.MSG_HLX_DOWN_FILES_RESP;
			Data = new byte[6];
			Data[0] = AuthCode[0];
			Data[1] = AuthCode[1];
			Data[2] = blocklen;
			// The block count is sent as 16 bits, high byte first. For example, 4 blocks become
			// 0x00 then 0x04.
			Data[3] = (byte)(lastblock >> 8);
			Data[4] = (byte)(lastblock & 0xFF);
			Data[5] = filenum;
		}
	}
}
