namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
	/// <summary>
	/// Positions in an HLX frame as BaseProtocolMessage.CreateMessage builds it (ByteBuffer's header): the length
	/// byte (data plus command), the command, and the first data byte.
	/// </summary>
	public enum eHlxProtocolFields
	{
		Size = 9,
		Command = 10,
		Data = 11
	}
}
