/*
 * Declares a bare message type derived from the Protocol825 base.
 */
using Brarenix.Musketeer.Server.Messages.Protocol825;

namespace App.Access.Reserved
{
    internal sealed class ReservedMessage : BaseAc825ProtocolMessage
    {
    }
}
