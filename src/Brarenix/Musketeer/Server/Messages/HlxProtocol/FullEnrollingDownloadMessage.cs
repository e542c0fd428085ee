/*
 * Groups the enrollment download into one linked command with empty data. It queues one
 * EnrollingDownloadMessage per enrollment type, read from the panel's enrollmentInfo with its ID
 * and a copy of its auth code. HLX20PanelInfo panels get three types. Any other panel is treated
 * as HLX40PanelInfo and gets a fourth.
 */
using System.Linq;

using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
	internal sealed class FullEnrollingDownloadMessage : HlxLinkedMessage
	{
		public FullEnrollingDownloadMessage(int netid, byte[] authcode, AbstractHlxPanelInfo pnl) : base(netid, authcode)
		{
			Command = eHlxCommands.MSG_HLX_ENROLLINGDOWN;
			Data = new byte[0];
			// The HLX20 branch queues HISTORY, BUILDING and DEVICES. The else branch adds
			// EXPANDERS, and its cast throws InvalidCastException for any panel that is neither
			// type.
			if (pnl is HLX20PanelInfo)
			{
				AddMessage(new EnrollingDownloadMessage(pnl.ID, pnl.AuthCode.ToArray(), ((HLX20PanelInfo)pnl).enrollmentInfo, EnrollmentType.HISTORY));
				AddMessage(new EnrollingDownloadMessage(pnl.ID, pnl.AuthCode.ToArray(), ((HLX20PanelInfo)pnl).enrollmentInfo, EnrollmentType.BUILDING));
				AddMessage(new EnrollingDownloadMessage(pnl.ID, pnl.AuthCode.ToArray(), ((HLX20PanelInfo)pnl).enrollmentInfo, EnrollmentType.DEVICES));
			}
			else
			{
				AddMessage(new EnrollingDownloadMessage(pnl.ID, pnl.AuthCode.ToArray(), ((HLX40PanelInfo)pnl).enrollmentInfo, EnrollmentType.HISTORY));
				AddMessage(new EnrollingDownloadMessage(pnl.ID, pnl.AuthCode.ToArray(), ((HLX40PanelInfo)pnl).enrollmentInfo, EnrollmentType.BUILDING));
				AddMessage(new EnrollingDownloadMessage(pnl.ID, pnl.AuthCode.ToArray(), ((HLX40PanelInfo)pnl).enrollmentInfo, EnrollmentType.DEVICES));
				AddMessage(new EnrollingDownloadMessage(pnl.ID, pnl.AuthCode.ToArray(), ((HLX40PanelInfo)pnl).enrollmentInfo, EnrollmentType.EXPANDERS));
			}
		}
	}
}
