/*
 * Empty sealed message type over BaseAc825ProtocolMessage, marked with the LicenseKeyProvider
 * attribute.
 */
using System.ComponentModel;
using Brarenix.Musketeer.Server.Messages.Protocol825;
using adRiJK5GPiGP4n8FGu2;

namespace PanelCommands
{
    [LicenseProvider(typeof (LicenseKeyProvider))]
    internal sealed class PanelCommandMessage : BaseAc825ProtocolMessage
    {
    }
}
