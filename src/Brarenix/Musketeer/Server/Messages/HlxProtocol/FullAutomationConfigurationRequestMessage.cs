/*
 * Groups the automation configuration read into one linked command with empty data. It queues
 * requests for configuration blocks 0 and 1, then the key option request, all with the caller's
 * netid and authcode.
 */
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
	internal sealed class FullAutomationConfigurationRequestMessage : HlxLinkedMessage
	{
		public FullAutomationConfigurationRequestMessage(int netid, byte[] authcode) : base(netid, authcode)
		{
			this.Command = eHlxCommands.MSG_HLX_AUTOMATIONCONFIGREQ;
			this.Data = new byte[0];
			this.AddMessage(new AutomationConfigurationRequestMessage(netid, authcode, 0));
			this.AddMessage(new AutomationConfigurationRequestMessage(netid, authcode, 1));
			this.AddMessage(new AutomationKeyOptionRequestMessage(netid, authcode));
		}
	}
}
