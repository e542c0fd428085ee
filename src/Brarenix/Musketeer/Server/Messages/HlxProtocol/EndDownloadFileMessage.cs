namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
	using Shared.ACEntities;

	/// <summary>
	/// End download, instruct firmware to finish and reset.
	/// </summary>
	internal sealed class EndDownloadFileMessage : BaseHlxMessage
	{
		internal EndDownloadFileMessage(int netid, byte[] authcode) : base(netid, authcode)
		{
			Command = eHlxCommands.MSG_HLXENDDOWNLOADFILE;
			ExpectedResponse = eHlxCommands.MSG_HLX_DOWN_FILES_RESP;
			Data = new byte[2];
			// The payload is only the first two bytes of AuthCode. AuthCode must therefore hold at
			// least two bytes.
			Data[0] = AuthCode[0];
			Data[1] = AuthCode[1];
		}
	}
}
