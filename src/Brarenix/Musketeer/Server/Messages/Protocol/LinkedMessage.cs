/*
 * Wraps a queue of further AC messages in one message. AddMessage appends, PopLinkedMessage
 * removes from the front, and PushToTopLinkedMessage puts one back ahead of the rest. Infos
 * gathers the entity infos of every queued message in queue order. OutputOperation pairs an output
 * operation type with a minutes-and-seconds timer.
 */
using System.Collections.Generic;
using System.Linq;

using Brarenix.Musketeer.Server.Messages.Common;
using Brarenix.Musketeer.Shared.ACEntities;


namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    public struct OutputOperation
    {
        public OutputOperationType OpType;
        public byte TimerMinutes;
        public byte TimerSeconds;
    }


    public abstract class LinkedMessage : BaseAcProtocolMessage , LinkedMessages.ILinkedMessageQueue<BaseAcProtocolMessage>
    {
        protected readonly List<BaseAcProtocolMessage> lstLinkedMessages;

        public bool HasMessages
        {
            get
            {
                return lstLinkedMessages.Count > 0;
            }
        }

        public int MessageNumber
        {
            get
            {
                return lstLinkedMessages.Count;
            }
        }

        public override BaseEntityInfo[] Infos
        {
            get
            {
                List<BaseEntityInfo> lstInfos = new List<BaseEntityInfo>();
                // Queued messages with null Infos are skipped; a new array is built on each read
                // and is empty when the queue is.
                foreach (BaseAcProtocolMessage msg in lstLinkedMessages.Where(msg => msg.Infos != null))
                    lstInfos.AddRange(msg.Infos);

                BaseEntityInfo[] ret = lstInfos.ToArray();

                return ret;
            }
        }

        protected LinkedMessage(int id, int netid, int pnlid, IEnumerable<BaseAcProtocolMessage> arr)
			: base(id, netid, pnlid)
		{
		    // Copies the sequence, so later changes to the caller's collection do not reach the
		    // queue.
		    lstLinkedMessages = new List<BaseAcProtocolMessage>(arr);
		}

        protected LinkedMessage(int id, int netid, int pnlid)
			: base(id, netid, pnlid)
		{
		    lstLinkedMessages = new List<BaseAcProtocolMessage>();
		}

        public void AddMessage(BaseAcProtocolMessage msg)
        {
            lstLinkedMessages.Add(msg);
        }

        public BaseAcProtocolMessage PopLinkedMessage()
        {
            // Returns null instead of throwing when nothing is queued.
            if (lstLinkedMessages == null || lstLinkedMessages.Count == 0)
                return null;

            BaseAcProtocolMessage msg = lstLinkedMessages[0];
            lstLinkedMessages.RemoveAt(0);

            return msg;
        }

        public void PushToTopLinkedMessage(BaseAcProtocolMessage msg)
        {
            // Inserts at index 0, so the next PopLinkedMessage returns this message.
            lstLinkedMessages.Insert(0, msg);
        }
    }
}
