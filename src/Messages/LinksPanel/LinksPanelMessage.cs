/*
 * Empty sealed message type over BaseAcProtocolMessage, marked with the LicenseKeyProvider
 * attribute.
 */
using System.ComponentModel;
using Brarenix.Musketeer.Server.Messages.Protocol;
using adRiJK5GPiGP4n8FGu2;

namespace Messages.LinksPanel
{
    [LicenseProvider(typeof (LicenseKeyProvider))]
    internal sealed class LinksPanelMessage : BaseAcProtocolMessage
    {
    }
}
