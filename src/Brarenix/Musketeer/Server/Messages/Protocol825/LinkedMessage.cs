/*
 * Keeps an ordered queue of child protocol messages inside one message, so several messages can be
 * handled as one unit. Callers add at the tail with AddMessage, put a message back at the head
 * with PushToTopLinkedMessage, and take from the head with PopLinkedMessage. Once the queue is
 * empty, PopLinkedMessage returns null. The Infos override joins the infos of every queued child
 * into one new array, in queue order. All members work on the single list that the constructors
 * create.
 */
using System.Linq;
using System.Collections.Generic;
using Brarenix.Musketeer.Server.Messages;
using Brarenix.Musketeer.Shared.ACEntities;
using LinkedMessages;

namespace Brarenix.Musketeer.Server.Messages.Protocol825
{
	public abstract class LinkedMessage : BaseAc825ProtocolMessage, ILinkedMessageQueue<BaseAc825ProtocolMessage>
	{
		public bool HasMessages
		{
			get
			{
				return this.lstLinkedMessages.Count > 0;
			}
		}

		public int MessageNumber
		{
			get
			{
				return this.lstLinkedMessages.Count;
			}
		}

		public override BaseEntityInfo[] Infos
		{
			get
			{
                List<BaseEntityInfo> infos = new List<BaseEntityInfo>();

                // Children whose Infos is null are skipped, so an empty queue, or one where every
                // child has null Infos, yields an empty array, not null.
                IEnumerable<BaseAc825ProtocolMessage> infoMessages = from msg in lstLinkedMessages where msg.Infos != null select msg;

                foreach(BaseAc825ProtocolMessage msg in infoMessages)
                {
                    infos.AddRange(msg.Infos);
                }
                
                BaseEntityInfo[] result = infos.ToArray(); 

				return result;
			}
		}

		protected LinkedMessage(int id, int netid, int pnlid, IEnumerable<BaseAc825ProtocolMessage> arr) : base(id, netid, pnlid)
		{
			// The List constructor copies the sequence, so later changes to arr do not reach the
			// queue.
			this.lstLinkedMessages = new List<BaseAc825ProtocolMessage>(arr);
		}

		protected LinkedMessage(int id, int netid, int pnlid, BasePanelInfo panel) : base(id, netid, pnlid)
		{
			this.lstLinkedMessages = new List<BaseAc825ProtocolMessage>();
		}

		protected LinkedMessage(int id, int netid, int pnlid) : base(id, netid, pnlid)
		{
			this.lstLinkedMessages = new List<BaseAc825ProtocolMessage>();
		}

		public void AddMessage(BaseAc825ProtocolMessage msg)
		{
			this.lstLinkedMessages.Add(msg);
		}

		/// <summary>
		/// Messages come out in the order they were added; RemoveAt(0) shifts the rest down by one.
		/// </summary>
		public BaseAc825ProtocolMessage PopLinkedMessage()
		{
			if (this.lstLinkedMessages == null || this.lstLinkedMessages.Count == 0)
			{
				return null;
			}
			BaseAc825ProtocolMessage result = this.lstLinkedMessages[0];
			this.lstLinkedMessages.RemoveAt(0);
			return result;
		}

		/// <summary>
		/// A message popped and then pushed back here is the one the next PopLinkedMessage returns.
		/// </summary>
		public void PushToTopLinkedMessage(BaseAc825ProtocolMessage msg)
		{
			this.lstLinkedMessages.Insert(0, msg);
		}

		public void ClearMessages()
		{
			this.lstLinkedMessages.Clear();
		}

		protected readonly List<BaseAc825ProtocolMessage> lstLinkedMessages;
	}
}
