/*
 * Builds two AC825 protocol frames: a ticketed firmware acknowledge with a twelve-byte payload,
 * and a one-byte value command whose channel kind depends on a relay flag.
 */
using Brarenix.Musketeer.Server.Messages.Protocol825;

namespace FirmwareCommands
{
    internal sealed class FirmwareAckMessage : BaseAc825ProtocolMessage
    {
        private eFirmwareAck _ackState;

        public eFirmwareAck GetAckState() => _ackState;

        public void SetAckState(eFirmwareAck value) => _ackState = value;

        public FirmwareAckMessage(int address, int ticket, int frameType) : base(address, ticket, frameType)
        {
            Command = (AC215Commands)0x11;
            ExpectedResponse = (AC215Commands)0x92;
            BaseTicket = true;
            // Twelve zero bytes; the ack state field is not written into them here.
            Data = new byte[12];
        }
    }
}

namespace ValueCommands
{
    internal class SetByteMessage : BaseAc825ProtocolMessage
    {
        private int _byteValue;

        public int GetByteValue()
        {
            return _byteValue;
        }

        public SetByteMessage(int address, int ticket, int frameType, bool isRelay, int rowCount) : base(address, ticket, frameType)
        {
            Command = (AC215Commands)0x12;
            ExpectedResponse = (AC215Commands)0x93;
            // Relay channels use mode 3 and all others use mode 2.
            SetKind((Brarenix.Musketeer.Server.Messages.Common.ChannelMode)(isRelay ? 3 : 2));
            Data = new byte[1];
            // The cast keeps only the low eight bits in the default unchecked context, so rowCount
            // 300 sends 44 while GetByteValue still returns 300.
            Data[0] = (byte)rowCount;
            _byteValue = rowCount;
        }
    }
}
