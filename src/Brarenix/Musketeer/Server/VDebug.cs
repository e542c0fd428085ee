using ConfigCache;

namespace Brarenix.Musketeer.Server
{
    /// <summary>
    /// Debug switches read from the settings file; each is on only when its key is "1".
    /// </summary>
    internal static class VDebug
    {
        /// <summary>
        /// When on, the networks manager keeps no networks and polls none (key NoNetworkManager).
        /// </summary>
        internal static bool NetworkManager => SettingsStore.GetValueOrDefault("NoNetworkManager", "0") == "1";
    }
}
