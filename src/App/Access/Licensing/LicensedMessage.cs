/*
 * Declares an empty message type on the Protocol825 base message.
 */
using Brarenix.Musketeer.Server.Messages.Protocol825;

namespace App.Access.Licensing
{
    internal sealed class LicensedMessage : BaseAc825ProtocolMessage
    {
    }
}
