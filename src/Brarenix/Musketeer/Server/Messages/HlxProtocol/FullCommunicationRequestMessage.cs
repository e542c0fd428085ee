/*
 * Groups the communication settings read into one linked command with empty data. It queues
 * requests for the numbers and codes, the GPRS settings and the global settings, in that order.
 */
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
	internal sealed class FullCommunicationRequestMessage : HlxLinkedMessage
	{
		public FullCommunicationRequestMessage(int netid, byte[] authcode) : base(netid, authcode)
		{
			Command = eHlxCommands.MSG_HLX_COMMUNICATIONREQ;
			Data = new byte[0];
			AddMessage(new CommunicationNumbersAndCodesRequestMessage(netid, authcode));
			AddMessage(new GPRSSettingsRequestMessage(netid, authcode));
			AddMessage(new GlobalCommunicationSettingsRequestMessage(netid, authcode));
		}
	}
}
