using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    /// <summary>
    /// Sets a panel's clock, in either protocol; Automatic tells the server's own time sync from a user's request.
    /// </summary>
    internal interface IUpdateTimeDateMessage
    {
        bool Automatic { get; }
    }
}
