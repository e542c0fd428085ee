/*
 * Builds two AC825 frames: a flag switch whose first data byte is 1 or 0, and a reset with an
 * empty payload.
 */
using Brarenix.Musketeer.Server.Messages.Protocol825;

namespace FlagCommands
{
    internal sealed class SetFlagMessage : BaseAc825ProtocolMessage
    {
        private bool _flagValue;

        internal bool GetFlagValue() => _flagValue;

        private void SetFlagValue(bool value) => _flagValue = value;

        public SetFlagMessage(int address, int ticket, int frameType, bool bActivate)
            : base(address, ticket, frameType)
        {
            Command = (AC215Commands)0x20;
            ExpectedResponse = (AC215Commands)0x80;

            // Two bytes; only the first is set, and the second stays zero.
            Data = new byte[2];
            Data[0] = (byte)(bActivate ? 0x01 : 0x00);
            // Mirrors Data[0] as a bool, which GetFlagValue returns.
            SetFlagValue(bActivate);
        }
    }
}

namespace ResetCommands
{
    internal sealed class ResetMessage : BaseAc825ProtocolMessage
    {
        public ResetMessage(int address, int ticket, int frameType)
            : base(address, ticket, frameType)
        {
            Command = (AC215Commands)0x50;
            ExpectedResponse = (AC215Commands)0x00;
            Data = new byte[0];
        }
    }
}
