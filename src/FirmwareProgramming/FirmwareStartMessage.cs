/*
 * A linked firmware-programming message with a readonly block index that only internal callers can
 * read, through GetBlockIndex.
 */
using Brarenix.Musketeer.Server.Messages;
using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Server.Messages.Protocol825;
using LinkedMessages;

namespace FirmwareProgramming
{
	internal sealed class FirmwareStartMessage : LinkedMessage, IFirmwareProgrammingMessage, IMessage
	{
		internal int GetBlockIndex()
		{
			return this.blockIndex;
		}

		private readonly int blockIndex;
	}
}
