/*
 * An empty sealed message type that adds nothing to BaseAc825ProtocolMessage.
 */
using Brarenix.Musketeer.Server.Messages.Protocol825;
using Brarenix.Musketeer.Shared.ACEntities;
using LinkedMessages;

namespace AppendMessage
{
	internal sealed class ByteAppendMessage : BaseAc825ProtocolMessage
	{
	}
}
