/*
 * Message type that exposes a reader byte and a user-selection value through read-only properties
 * for IForgiveAntipassbackMessage.
 */
using System.ComponentModel;
using Brarenix.Musketeer.Server.Messages.Protocol;
using adRiJK5GPiGP4n8FGu2;

namespace Messages.AntipassbackForgive
{
    [LicenseProvider(typeof (LicenseKeyProvider))]
    internal sealed class AntipassbackForgiveMessage : BaseAcProtocolMessage, IForgiveAntipassbackMessage, IMessage
    {
        public byte Reader
        {
            get
            {
                return _reader;
            }
        }

        /// <summary>
        /// Readonly, so it can be set only in a constructor or initializer.
        /// </summary>
        private readonly byte _reader;

        public ushort UserSelection
        {
            get
            {
                return _userSelection;
            }
        }

        private readonly ushort _userSelection;
    }
}
