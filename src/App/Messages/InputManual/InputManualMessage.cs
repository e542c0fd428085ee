/*
 * A manual input message on the base protocol that exposes an array of input operations. Only the
 * class itself can set that array.
 */
using Brarenix.Musketeer.Server.Messages.Protocol;

namespace App.Messages.InputManual
{
    internal sealed class InputManualMessage : BaseAcProtocolMessage, IInputManualMessage, IMessage
    {
        private const int MaxInputs = 16;
        public InputOperation[] Operations { get; private set; }
    }
}
