/*
 * A reader-configuration message that uses the linked-message child queue unchanged and adds
 * nothing.
 */
using Brarenix.Musketeer.Server.Messages;
using Brarenix.Musketeer.Server.Messages.Protocol825;
using Brarenix.Musketeer.Shared.ACEntities;
using LinkedMessages;

namespace MessageBatches
{
	internal sealed class ReaderConfigMessage : LinkedMessage
	{
	}
}
