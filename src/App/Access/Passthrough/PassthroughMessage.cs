/*
 * Declares a message type with no members of its own beyond the base.
 */
using Brarenix.Musketeer.Server.Messages.Protocol825;

namespace App.Access.Passthrough
{
    internal sealed class PassthroughMessage : BaseAc825ProtocolMessage
    {
    }
}
