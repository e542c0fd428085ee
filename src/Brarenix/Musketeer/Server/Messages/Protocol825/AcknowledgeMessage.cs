/*
 * Builds an acknowledgement frame for the AC-825 protocol. It uses command ACTING_ACK with an
 * empty payload, and ExpectedResponse is set to NOTHING.
 */
using System.Diagnostics.CodeAnalysis;
using Brarenix.Musketeer.Server.Messages.Protocol825;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;

namespace Brarenix.Musketeer.Server.Messages.Protocol825
{
	[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "The data acces layer must access many objects.")]
	internal sealed class AcknowledgeMessage : BaseAc825ProtocolMessage
	{
		public AcknowledgeMessage(int id, int netid, int pnlid) : base(id, netid, pnlid)
		{
			Command = AC215Commands.ACTING_ACK;
			ExpectedResponse = AC215Commands.NOTHING;
			Data = new byte[0];
		}
	}
}
