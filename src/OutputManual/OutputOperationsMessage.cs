/*
 * A manual output-operation message with a readonly array of OutputOperation entries and
 * MaxOperations set to 32. The getter returns the stored array itself, so callers can change its
 * elements.
 */
using Brarenix.Musketeer.Server.Messages;
using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Server.Messages.Protocol825;
using Brarenix.Musketeer.Server.Messages.Protocol825.Helpers;
using Brarenix.Musketeer.Shared;
using LinkedMessages;

namespace OutputManual
{
	internal sealed class OutputOperationsMessage : BaseAc825ProtocolMessage, IOutputManualMessage, IMessage
	{
		public OutputOperation[] Operations
		{
			get
			{
				return this.operations;
			}
		}

		private const int MaxOperations = 32;

		private readonly OutputOperation[] operations;
	}
}
