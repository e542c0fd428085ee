/*
 * An AC825 protocol message that adds nothing to its base class.
 */
using Brarenix.Musketeer.Server.Messages.Protocol825;

namespace PassiveCommands
{
    internal sealed class NoOpProtocolMessage : BaseAc825ProtocolMessage
    {

    }

}
