/*
 * Builds a NACK frame with a two-byte zero payload, also expecting NACK as its response.
 */
using Brarenix.Musketeer.Server.Messages.Protocol825;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.Protocol_825
{
	internal class NackMessage : BaseAc825ProtocolMessage
	{
        public NackMessage(int id, int netid, int pnlid) : base(id, netid, pnlid)
		{
		    Command = AC215Commands.NACK;
            ExpectedResponse = AC215Commands.NACK;
		    Data = new byte[2];
		}
    }
}
