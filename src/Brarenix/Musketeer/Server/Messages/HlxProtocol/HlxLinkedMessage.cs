/*
 * Base for commands that stand for an ordered queue of sub-messages. Subclasses fill the queue
 * with AddMessage. A caller takes sub-messages from the front with PopLinkedMessage and can push
 * one back with PushToTopLinkedMessage. CheckResponse passes the response to the sub-message
 * popped last, so a response can only be checked after at least one pop.
 */
using System.Collections.Generic;
using System.Diagnostics;

using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
    internal abstract class HlxLinkedMessage : BaseHlxMessage
    {
        /// <summary>
        /// Index 0 is the next message to send. Subclasses insert at 0 to resend a message.
        /// </summary>
        protected readonly List<BaseHlxMessage> lstLinkedMessages;

        private BaseHlxMessage _currMessage;

        internal bool HasMessages
        {
            [DebuggerStepThrough]
            get
            {
                return lstLinkedMessages.Count > 0;
            }
        }
        /// <summary>
        /// Gives the number of messages still waiting, not the number originally queued.
        /// </summary>
        internal int MessageNumber
        {
            get
            {
                return lstLinkedMessages.Count;
            }
        }

        protected HlxLinkedMessage(int netid, byte[] authcode, IEnumerable<BaseHlxMessage> arr) : base(netid, authcode)
        {
            // Copies the given sequence in its order.
            lstLinkedMessages = new List<BaseHlxMessage>(arr);
            ExpectedResponse = eHlxCommands.MSG_HLX_OPERATION_OUTOFRANGE;
        }
        protected HlxLinkedMessage(int netid, byte[] authcode) : base(netid, authcode)
        {
            lstLinkedMessages = new List<BaseHlxMessage>();
            ExpectedResponse = eHlxCommands.MSG_HLX_OPERATION_OUTOFRANGE;
        }

	    internal void AddMessage(BaseHlxMessage msg)
	    {
		    lstLinkedMessages.Add(msg);
	    }

	    /// <summary>
	    /// Returns null once the queue is empty. A popped message is kept in _currMessage for
	    /// CheckResponse.
	    /// </summary>
	    public BaseHlxMessage PopLinkedMessage()
	    {
		    if (lstLinkedMessages == null || lstLinkedMessages.Count == 0)
		    {
			    return null;
		    }
		    _currMessage = lstLinkedMessages[0];
		    lstLinkedMessages.RemoveAt(0);
		    return _currMessage;
	    }

		public void PushToTopLinkedMessage(BaseHlxMessage msg)
		{
			lstLinkedMessages.Insert(0, msg);
		}

		/// <summary>
		/// Uses the last popped sub-message. Before any pop, _currMessage is null and this call
		/// throws.
		/// </summary>
		public override bool CheckResponse(eHlxCommands response)
		{
			return _currMessage.CheckResponse(response);
		}
	}
}
