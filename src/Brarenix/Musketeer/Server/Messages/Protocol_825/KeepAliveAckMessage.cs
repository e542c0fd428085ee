/*
 * Builds a KEEPALIVE_ACK frame with an empty payload, expecting a KEEPALIVE in return.
 */
using System.Diagnostics.CodeAnalysis;
using Brarenix.Musketeer.Server.Messages.Protocol825;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.Protocol_825
{
	[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
	internal class KeepAliveAckMessage : BaseAc825ProtocolMessage
	{
        public KeepAliveAckMessage(int id, int netid, int pnlid) : base(id, netid, pnlid)
		{
		    Command = AC215Commands.KEEPALIVE_ACK;
            ExpectedResponse = AC215Commands.KEEPALIVE;
		    Data = new byte[0];
		}
    }
}
