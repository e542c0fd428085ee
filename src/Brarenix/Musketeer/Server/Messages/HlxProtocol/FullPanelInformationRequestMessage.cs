/*
 * Groups the panel parameter read into one linked command with empty data. It queues the installer
 * code request, then the panel information request.
 */
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
	internal sealed class FullPanelInformationRequestMessage : HlxLinkedMessage
	{
		public FullPanelInformationRequestMessage(int netid, byte[] authcode) : base(netid, authcode)
		{
			Command = eHlxCommands.MSG_HLXPANELPARA;
			Data = new byte[0];
			AddMessage(new InstallerCodeRequestMessage(netid, authcode));
			AddMessage(new PanelInformationRequestMessage(netid, authcode));
		}
	}
}
