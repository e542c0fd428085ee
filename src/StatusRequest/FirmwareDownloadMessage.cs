/*
 * A firmware download message that sends FirmwareDownload with an empty payload, expects a plain
 * Ack and sets BaseTicket on the base message.
 */
using Brarenix.Musketeer.Server.Messages.Protocol825;
using LinkedMessages;

namespace StatusRequest
{
	internal sealed class FirmwareDownloadMessage : BaseAc825ProtocolMessage
	{
		public FirmwareDownloadMessage(int id, int netid, int pnlid) : base(id, netid, pnlid)
		{
			this.Command = AC215Commands.FirmwareDownload;
			this.ExpectedResponse = AC215Commands.Ack;
			base.BaseTicket = true;
			this.Data = new byte[0];
		}
	}
}
