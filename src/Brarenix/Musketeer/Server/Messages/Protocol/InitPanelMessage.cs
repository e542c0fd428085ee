/*
 * Chains three panel messages, passed to the base in this order, under one linked-message
 * priority: a firmware request that keeps the counter and marks the post-upgrade case, a
 * special-requests message carrying the erase flag, then a time-and-date update.
 */
using System;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    /// <summary>
    /// A class for initializing a panel
    /// </summary>
    internal sealed class InitPanelMessage : LinkedMessage, IInitPanelMessage
    {
        public InitPanelMessage(int id, int netid, int pnlid, bool erasealldata)
            : base(id, netid, pnlid, new BaseAcProtocolMessage[] { 
                new RequestFirmwareMessage(0, netid, pnlid, true, true),                
                new SendSpecialRequestsMessage(0, netid, pnlid, erasealldata),
                new UpdateTimeDateMessage (0, netid, pnlid, new TimeSpan(), true)
            })
        {
            Priority = MessagesPriority.LinkedMessagePriority(eLinkedMessages.eInitPanelMessage);
        }
    }
}
