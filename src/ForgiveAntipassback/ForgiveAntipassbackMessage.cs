/*
 * Message for forgiving antipassback that exposes a reader byte and a user selection value through
 * read-only properties over readonly fields.
 */
using Brarenix.Musketeer.Server.Messages.Common;
using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Shared;


namespace ForgiveAntipassback
{
    internal sealed class ForgiveAntipassbackMessage : BaseAcProtocolMessage , IForgiveAntipassbackMessage
    {
		private readonly byte reader;
		public byte Reader { get{ return reader; } }

		private readonly ushort user_selection;
		public ushort UserSelection { get { return user_selection; } }
    }
}
