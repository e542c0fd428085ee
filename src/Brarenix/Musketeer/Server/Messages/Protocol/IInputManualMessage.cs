using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    /// <summary>
    /// A manual operation on a panel's inputs, in either protocol.
    /// </summary>
    internal interface IInputManualMessage
    {
        AC215Commands Command { get; }
        InputOperation[] Operations { get; }
    }
}
