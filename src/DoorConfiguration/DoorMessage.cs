/*
 * A door-configuration message that carries a single door number in a readonly field, so it can be
 * assigned only during construction, exposed through DoorNum.
 */
using Brarenix.Musketeer.Server.Messages;
using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Server.Messages.Protocol825;
using Brarenix.Musketeer.Shared.ACEntities;
using LinkedMessages;

namespace DoorConfiguration
{
	internal sealed class DoorMessage : BaseAc825ProtocolMessage, IUpdateDoorConfigurationsMessage, IMessage
	{
		public int DoorNum
		{
			get
			{
				return this.doorNum;
			}
		}

		private readonly int doorNum;
	}
}
