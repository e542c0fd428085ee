/*
 * Splits an array of input/output infos into two ReservedMessage children queued on one linked
 * message. The priority comes from the InOuts linked-message setting.
 */
using System.Linq;
using App.Access.Reserved;
using Brarenix.Musketeer.Server.Messages;
using Brarenix.Musketeer.Server.Messages.Protocol.Backend.Extensions;
using Brarenix.Musketeer.Server.Messages.Protocol825;
using Brarenix.Musketeer.Shared.ACEntities;
using LinkedMessages;

namespace InOutBatch
{
	internal sealed class InputsMessage : LinkedMessage
	{
		public InputsMessage(int id, int netid, int pnlid, InOutInfo[] inOuts, BasePanelInfo panel) : base(id, netid, pnlid)
		{
			base.Priority = MessagesPriority.LinkedMessagePriority(eLinkedMessages.InOuts);
			// The first child gets items 0 to 15 with index 0, and the second gets the rest with
			// index 1. With 20 items that is 16 and 4; with 10 items the second child gets an
			// empty array.
			base.AddMessage(new ReservedMessage(id, netid, pnlid, inOuts.Take(16).ToArray<InOutInfo>(), panel, 0));
			base.AddMessage(new ReservedMessage(id, netid, pnlid, inOuts.Skip(16).ToArray<InOutInfo>(), panel, 1));
		}
	}
}
