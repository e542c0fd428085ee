/*
 * Builds a KEEPALIVE_REQUEST frame with an empty payload, expecting KEEPALIVE as the reply.
 */
using Brarenix.Musketeer.Server.Messages.Protocol825;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.Protocol_825
{
	internal class KeepAliveMessage : BaseAc825ProtocolMessage
	{
        public KeepAliveMessage(int id, int netid, int pnlid) : base(id, netid, pnlid)
		{
		    Command = AC215Commands.KEEPALIVE_REQUEST;
            ExpectedResponse = AC215Commands.KEEPALIVE;
		    Data = new byte[0];
		}
    }
}
