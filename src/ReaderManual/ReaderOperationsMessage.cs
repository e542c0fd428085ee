/*
 * A manual reader-operation message with a readonly array of ReaderOperation entries. The getter
 * returns that same array instance, so element changes are shared.
 */
using Brarenix.Musketeer.Server.Messages;
using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Server.Messages.Protocol825;
using Brarenix.Musketeer.Shared;
using LinkedMessages;

namespace ReaderManual
{
	internal sealed class ReaderOperationsMessage : BaseAc825ProtocolMessage, IReaderManualMessage, IMessage
	{
		public ReaderOperation[] Operations
		{
			get
			{
				return this.operations;
			}
		}

		private readonly ReaderOperation[] operations;
	}
}
