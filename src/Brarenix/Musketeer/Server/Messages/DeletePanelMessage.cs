/*
 * Names a panel to delete by its id alone, with no other panel details.
 */
using Brarenix.Musketeer.Server.Messages;

namespace Brarenix.Musketeer.Server.Messages
{
    public sealed class DeletePanelMessage : PanelMessage
    {
        public DeletePanelMessage(int id)
            : base(id)
        {
            // Left intentionally empty
        }
    }
}
