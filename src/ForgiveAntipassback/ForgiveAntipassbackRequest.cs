/*
 * A request to forgive antipassback that carries a reader byte and a 16-bit user selection. Both
 * are readonly fields set at construction and read through get-only properties.
 */
using Brarenix.Musketeer.Server.Messages;
using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Server.Messages.Protocol825;
using LinkedMessages;

namespace ForgiveAntipassback
{
	internal sealed class ForgiveAntipassbackRequest : BaseAc825ProtocolMessage, IForgiveAntipassbackMessage, IMessage
	{
		public byte Reader
		{
			get
			{
				return this.reader;
			}
		}

		public ushort UserSelection
		{
			get
			{
				return this.userSelection;
			}
		}

		private readonly byte reader;

		private readonly ushort userSelection;
	}
}
