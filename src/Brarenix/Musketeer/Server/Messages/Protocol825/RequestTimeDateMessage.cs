/*
 * Asks a panel for its current date and time; the request has no payload and expects
 * rspPanelDateTime in reply.
 */
using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.Protocol825
{
    internal sealed class RequestTimeDateMessage : BaseAc825ProtocolMessage
    {
        public RequestTimeDateMessage(int id, int netid, int pnlid)
            : base(id, netid, pnlid)
        {
            this.Command = AC215Commands.cmdRequestDateTime;
            this.ExpectedResponse = AC215Commands.rspPanelDateTime;
            this.Data = new byte[0];
        }
    }
}
