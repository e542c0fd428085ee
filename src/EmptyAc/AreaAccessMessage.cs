/*
 * A sealed AC protocol message that adds nothing to BaseAcProtocolMessage.
 */
using Brarenix.Musketeer.Server.Messages.Common;
using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Shared;


namespace EmptyAc
{
    internal sealed class AreaAccessMessage : BaseAcProtocolMessage
    {
    }
}
