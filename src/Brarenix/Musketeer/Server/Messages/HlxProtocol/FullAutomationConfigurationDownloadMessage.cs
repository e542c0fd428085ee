/*
 * Groups the automation configuration download into one linked command with empty data of its own.
 * It queues, in order, configuration blocks 0 and 1 from the panel's first two PGM entries, then
 * the key options.
 */
using System.Linq;

using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
	internal sealed class FullAutomationConfigurationDownloadMessage : HlxLinkedMessage
	{
		public FullAutomationConfigurationDownloadMessage(int netid, byte[] authcode, AbstractHlxPanelInfo pnl) : base(netid, authcode)
		{
			this.Command = eHlxCommands.MSG_HLX_AUTOMATIONCONFIGDOWN;
			this.Data = new byte[0];
			// The sub-messages take the panel's own ID and a fresh copy of its auth code, not the
			// netid and authcode constructor arguments.
			this.AddMessage(new AutomationConfigurationDownloadMessage(pnl.ID, pnl.AuthCode.ToArray(), pnl.autoSettingsInfo.PGM[0], 0));
			this.AddMessage(new AutomationConfigurationDownloadMessage(pnl.ID, pnl.AuthCode.ToArray(), pnl.autoSettingsInfo.PGM[1], 1));
			this.AddMessage(new AutomationKeyOptionDownloadMessage(pnl.ID, pnl.AuthCode.ToArray(), pnl.autoSettingsInfo));
		}
	}
}
