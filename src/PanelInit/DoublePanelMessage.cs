/*
 * A panel initialisation message built on LinkedMessage, so it carries a queue of child messages
 * taken out in order by PopLinkedMessage.
 */
using Brarenix.Musketeer.Server.Messages;
using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Server.Messages.Protocol825;
using Brarenix.Musketeer.Server.Messages.Protocol825.PanelSerializer;
using Brarenix.Musketeer.Shared.ACEntities;
using LinkedMessages;

namespace PanelInit
{
	internal sealed class DoublePanelMessage : LinkedMessage, IInitPanelMessage, IMessage
	{
	}
}
