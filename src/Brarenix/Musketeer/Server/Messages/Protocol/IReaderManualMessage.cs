using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    /// <summary>
    /// A manual operation on a panel's readers, in either protocol.
    /// </summary>
    internal interface IReaderManualMessage
    {
        AC215Commands Command { get; }
        ReaderOperation[] Operations { get; }
    }
}
