/*
 * Adds nothing to ILinkedMessage except the license check, which its static constructor runs on
 * the first use of the type.
 */
using System.ComponentModel;
using Brarenix.Musketeer.Server.Messages.HlxProtocol;

namespace LicenseStubs
{
    [LicenseProvider( typeof( Licensing3.LicenseKeyProvider ) )]
    internal sealed class PanelConfigurationDownloadMessage : Composite.ILinkedMessage
    {
        static PanelConfigurationDownloadMessage()
        {
            LicenseManager.Validate(typeof(PanelConfigurationDownloadMessage));
        }
    }
}
