using System.ComponentModel;

namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
    /// <summary>
    /// A message sent when system status message was activated from
    /// remote PC and not from the panel.
    /// </summary>
    [LicenseProvider(typeof(LicenseTypes.DBLicenseProvider))]
    public sealed class SystemStatusRemotePcActivationMessage : BaseHlxMessage
    {
        /// <summary>
        /// Validated on first use of the type, like the other message classes.
        /// </summary>
        static SystemStatusRemotePcActivationMessage()
        {
            LicenseManager.Validate(typeof(SystemStatusRemotePcActivationMessage));
        }
    }
}
