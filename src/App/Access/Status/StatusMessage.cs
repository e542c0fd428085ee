/*
 * Declares a memberless message type on the Protocol825 base class.
 */
using Brarenix.Musketeer.Server.Messages.Protocol825;

namespace App.Access.Status
{
    internal sealed class StatusMessage : BaseAc825ProtocolMessage
    {
    }
}
