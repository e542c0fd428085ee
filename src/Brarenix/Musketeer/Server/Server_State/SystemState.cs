using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Server_State
{
    /// <summary>
    /// The state of the running server that the engine and its handlers share.
    /// </summary>
    internal static class SystemState
    {
        /// <summary>
        /// True when the server runs as a service (set from ServerRoot.IsService at each start).
        /// </summary>
        internal static bool IsService { get; set; }

        /// <summary>
        /// The server status last known.
        /// </summary>
        internal static eServerStatus ServerStatus { get; set; }
    }
}
