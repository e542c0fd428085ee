/*
 * Empty sealed message type over LinkedMessage, marked with the LicenseKeyProvider license
 * attribute.
 */
using System.ComponentModel;
using Brarenix.Musketeer.Server.Messages.Protocol;
using adRiJK5GPiGP4n8FGu2;

namespace PanelLinkedMessages
{
    [LicenseProvider(typeof (LicenseKeyProvider))]
    internal sealed class PanelLinkedMessage : LinkedMessage
    {
    }
}
