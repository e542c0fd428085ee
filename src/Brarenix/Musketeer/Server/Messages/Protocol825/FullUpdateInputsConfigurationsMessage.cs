/*
 * Splits input configurations across two UpdateInputsConfigurationsMessage parts: the first 16
 * entries go with index 0 and the rest with index 1. Both parts are always added, so with 16 or
 * fewer entries the second part carries an empty array.
 */
using Brarenix.Musketeer.Server.Messages.Protocol825;
using Brarenix.Musketeer.Shared.ACEntities;
using System.Linq;

namespace Brarenix.Musketeer.Server.Messages.Protocol825
{
    internal sealed class FullUpdateInputsConfigurationsMessage : LinkedMessage
    {
        public FullUpdateInputsConfigurationsMessage(int id, int netid, int pnlid, InOutInfo[] infos, BasePanelInfo pnl) 
            : base(id, netid, pnlid)
        {
            Priority = MessagesPriority.LinkedMessagePriority(eLinkedMessages.UpdateInputsConfigurations);
            AddMessage(new UpdateInputsConfigurationsMessage(id, netid, pnlid, infos.Take(16).ToArray(), pnl, 0));
            AddMessage(new UpdateInputsConfigurationsMessage(id, netid, pnlid, infos.Skip(16).ToArray(), pnl, 1));
        }
    }
}
