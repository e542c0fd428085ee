using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// The byte of an HLX acknowledge (eHlxCommands.SEND_ACKNOWLEDGE): how the panel took the command.
	/// </summary>
	[Serializable]
	public enum eHlxAcknowledgeResponse : byte
	{
		OK,
		WrongAuthorizationCode,
		WrongData,
		Busy,
		NotSupported,
		ACK = OK
	}
}
