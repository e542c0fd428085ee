using System.Configuration;

namespace Brarenix.Musketeer.Server.Properties
{
    /// <summary>
    /// The server's application settings (the program's config file).
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>
        /// Configuration mode: the engine lets clients configure panels without the usual checks.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("False")]
        public bool ConfigModeEnable => (bool)this["ConfigModeEnable"];

        /// <summary>
        /// How long an AC-825 panel stays in configuration mode without the server (the byte its
        /// configuration carries); Ac825Network falls back to 15 when the setting can't be read.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("15")]
        public byte ConfigModeTimeout => (byte)this["ConfigModeTimeout"];
    }
}
