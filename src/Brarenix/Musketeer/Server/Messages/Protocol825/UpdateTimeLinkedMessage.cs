/*
 * Declares a linked message type that passes its three identifiers unchanged to the base.
 */
namespace Brarenix.Musketeer.Server.Messages.Protocol825
{
    public sealed class UpdateTimeLinkedMessage : LinkedMessage
    {
        public UpdateTimeLinkedMessage(int id, int netid, int pnlid) : base(id, netid, pnlid)
        {
        }
    }
}
