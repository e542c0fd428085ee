/*
 * Builds a panel status request that sends the PanelStatus command with an empty payload and
 * expects a PanelStatusResponse reply.
 */
using Brarenix.Musketeer.Server.Messages.Protocol825;
using LinkedMessages;

namespace EmptyCommand
{
	internal sealed class PanelStatusMessage : BaseAc825ProtocolMessage
	{
		public PanelStatusMessage(int id, int netid, int pnlid) : base(id, netid, pnlid)
		{
			this.Command = AC215Commands.PanelStatus;
			this.ExpectedResponse = AC215Commands.PanelStatusResponse;
			this.Data = new byte[0];
		}
	}
}
