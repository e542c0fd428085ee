/*
 * Groups the enrollment read into one linked command with empty data. It queues requests for
 * HISTORY, BUILDING and DEVICES.
 */
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
	internal sealed class FullEnrollingRequestMessage : HlxLinkedMessage
	{
		public FullEnrollingRequestMessage(int netid, byte[] authcode, bool isHlx40) : base(netid, authcode)
		{
			Command = eHlxCommands.MSG_HLX_ENROLLINGREQ;
			Data = new byte[0];
			AddMessage(new EnrollingRequestMessage(netid, authcode, EnrollmentType.HISTORY));
			AddMessage(new EnrollingRequestMessage(netid, authcode, EnrollmentType.BUILDING));
			AddMessage(new EnrollingRequestMessage(netid, authcode, EnrollmentType.DEVICES));
			// EXPANDERS is requested only when the caller marks the panel as HLX40, which matches
			// the download side.
			if (isHlx40)
			{
				AddMessage(new EnrollingRequestMessage(netid, authcode, EnrollmentType.EXPANDERS));
			}
		}
	}
}
