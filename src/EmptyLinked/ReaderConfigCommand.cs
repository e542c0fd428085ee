/*
 * A sealed linked message that adds nothing to LinkedMessage.
 */
using Brarenix.Musketeer.Server.Messages.Common;
using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Shared;


namespace EmptyLinked
{
    internal sealed class ReaderConfigCommand : LinkedMessage
    {
    }
}
