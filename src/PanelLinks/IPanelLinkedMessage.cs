/*
 * Puts HLX messages at the front of children: Enqueue inserts the given message at index 0, and
 * MoveToFront copies an in-range queuedMessages entry there without removing it, ignoring other
 * indexes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using Brarenix.Musketeer.Server.Messages.HlxProtocol;

namespace PanelLinks
{
	internal sealed class IPanelLinkedMessage : Composite.ILinkedMessage
	{
		public void Enqueue(BaseHlxMessage message)
		{
			this.children.Insert(0, message);
		}

		public void MoveToFront(int index)
		{
			if (index >= 0 && index < this.queuedMessages.Count)
			{
				this.children.Insert(0, this.queuedMessages[index]);
			}
		}

		private readonly List<BaseHlxMessage> queuedMessages;
	}
}
