/*
 * Builds a REQUEST_STATUS frame with an empty payload; the panel's answer is expected as
 * KEEPALIVE.
 */
using Brarenix.Musketeer.Server.Messages.Protocol825;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.Protocol825
{
	internal sealed class RequestStatusMessage : BaseAc825ProtocolMessage
	{
        public RequestStatusMessage(int id, int netid, int pnlid) : base(id, netid, pnlid)
		{
			Command = AC215Commands.REQUEST_STATUS;
			ExpectedResponse = AC215Commands.KEEPALIVE;
			Data = new byte[0];
		}
	}
}
