/*
 * Manual input message exposing an array of input operations that only this class can replace.
 */
using Brarenix.Musketeer.Server.Messages.Common;
using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Shared;


namespace InputManual
{
    internal sealed class InputManualMessage : BaseAcProtocolMessage, IInputManualMessage
    {
        private const int INPUT_OP_NR = 16;

        public InputOperation[] Operations { get; private set; }
    }
}
