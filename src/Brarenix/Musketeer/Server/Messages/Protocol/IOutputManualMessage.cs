using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    /// <summary>
    /// A manual operation on a panel's outputs, in either protocol.
    /// </summary>
    internal interface IOutputManualMessage
    {
        AC215Commands Command { get; }
        OutputOperation[] Operations { get; }
    }
}
