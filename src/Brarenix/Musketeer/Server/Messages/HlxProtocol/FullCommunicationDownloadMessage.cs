/*
 * Groups the communication settings download into one linked command with empty data. It queues,
 * in order, the numbers and codes, the GPRS settings and the global settings, all taken from the
 * panel's commInfo. Each sub-message uses the panel's ID and a copy of its auth code.
 */
using System.Linq;

using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
	internal sealed class FullCommunicationDownloadMessage : HlxLinkedMessage
	{
		public FullCommunicationDownloadMessage(int netid, byte[] authcode, AbstractHlxPanelInfo pnl) : base(netid, authcode)
		{
			this.Command = eHlxCommands.MSG_HLX_COMMUNICATIONDOWN;
			this.Data = new byte[0];
			// Both panel types send the same three messages. The branch only selects which
			// concrete type's commInfo is read.
			var hlx40 = pnl as HLX40PanelInfo;
			if (hlx40 != null)
			{
				this.AddMessage(new CommunicationNumbersAndCodesDownloadMessage(pnl.ID, pnl.AuthCode.ToArray(), hlx40.commInfo));
				this.AddMessage(new GPRSSettingsDownloadMessage(pnl.ID, pnl.AuthCode.ToArray(), hlx40.commInfo.GPRSSettings));
				this.AddMessage(new GlobalCommunicationSettingsDownloadMessage(pnl.ID, pnl.AuthCode.ToArray(), hlx40.commInfo));
			}
			else
			{
				// Any panel that is not HLX40PanelInfo takes this branch, so this cast throws
				// InvalidCastException unless the panel is HLX20PanelInfo.
				var hlx20 = (HLX20PanelInfo) pnl;
				this.AddMessage(new CommunicationNumbersAndCodesDownloadMessage(pnl.ID, pnl.AuthCode.ToArray(), hlx20.commInfo));
				this.AddMessage(new GPRSSettingsDownloadMessage(pnl.ID, pnl.AuthCode.ToArray(), hlx20.commInfo.GPRSSettings));
				this.AddMessage(new GlobalCommunicationSettingsDownloadMessage(pnl.ID, pnl.AuthCode.ToArray(), hlx20.commInfo));

			}
		}
	}
}
