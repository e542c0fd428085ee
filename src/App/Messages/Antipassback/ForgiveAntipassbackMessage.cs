/*
 * An antipassback-forgive message on the 825 protocol base. It exposes a reader byte and a
 * user-selection value through read-only properties backed by readonly fields.
 */
using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Server.Messages.Protocol825;

namespace App.Messages.Antipassback
{
    internal sealed class ForgiveAntipassbackMessage : BaseAc825ProtocolMessage, IForgiveAntipassbackMessage, IMessage
    {
        private readonly byte reader;
        private readonly ushort userSelection;
        public byte Reader => reader;
        public ushort UserSelection => userSelection;
    }
}
