/*
 * Declares a sealed request type on the 825 protocol base that adds no members.
 */
using Brarenix.Musketeer.Server.Messages.Protocol825;

namespace App.Messages.Ac825Request
{
    internal sealed class Ac825ProtocolRequest : BaseAc825ProtocolMessage
    {
    }
}
