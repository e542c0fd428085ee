/*
 * A linked message for panel initialization that adds nothing to LinkedMessage.
 */
using Brarenix.Musketeer.Server.Messages.Common;
using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Shared;


namespace InitPanel
{
    internal sealed class PanelPollMessage : LinkedMessage, IInitPanelMessage
    {
    }
}
