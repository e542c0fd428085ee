/*
 * A sealed protocol message with no members of its own; everything comes from
 * BaseAc825ProtocolMessage.
 */
using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Server.Messages.Protocol825;
using Brarenix.Musketeer.Shared.ACEntities;
using LinkedMessages;

namespace GenericMessages
{
	internal sealed class GenericAc825Message : BaseAc825ProtocolMessage
	{
	}
}
