/*
 * A manual input-operation message that exposes an array of InputOperation entries through a
 * property only the class itself can assign, with MaxOperations set to 32.
 */
using Brarenix.Musketeer.Server.Messages;
using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Server.Messages.Protocol825;
using Brarenix.Musketeer.Server.Messages.Protocol825.Helpers;
using Brarenix.Musketeer.Server.Messages.Protocol825.Parsers;
using Brarenix.Musketeer.Shared;
using LinkedMessages;

namespace InputManual
{
	internal sealed class InputOperationsMessage : BaseAc825ProtocolMessage, IInputManualMessage, IMessage
	{
		public InputOperation[] Operations { get; private set; }

		private const int MaxOperations = 32;
	}
}
