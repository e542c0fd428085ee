using System.ComponentModel;

namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
    /// <summary>
    /// Get the DL2 states and faults status.
    /// </summary>
    [LicenseProvider(typeof(LicenseTypes.DBLicenseProvider))]
    public sealed class SystemStatusDownloadMessage : BaseHlxMessage
    {
        /// <summary>
        /// Runs once, before the first instance or static member is used; a licence failure here
        /// surfaces as a type initialization error on every later use.
        /// </summary>
        static SystemStatusDownloadMessage()
        {
            LicenseManager.Validate(typeof(SystemStatusDownloadMessage));
        }
    }
}
