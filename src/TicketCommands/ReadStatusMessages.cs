/*
 * Builds two AC825 frames. The first is a ticketed settings request (0xD7, expecting 0x80, empty
 * payload) that carries four flags. The second is an echo frame whose command and expected reply
 * are both 0x82, with two zero data bytes.
 */
using Brarenix.Musketeer.Server.Messages.Protocol825;

namespace TicketCommands
{
    internal class TicketSettingsMessage : BaseAc825ProtocolMessage
    {
        private bool _extraFlagOne;
        private bool _extraFlagTwo;
        private bool _extraFlagThree;
        private bool _extraFlagFour;

        public TicketSettingsMessage(int address, int ticket, int frameType)
            : base(address, ticket, frameType)
        {
            Command = (AC215Commands)0xD7;
            ExpectedResponse = (AC215Commands)0x80;
            // Marks the frame as ticketed through the base class, as FirmwareAckMessage also does.
            BaseTicket = true;
            Data = new byte[0];
            // All four flags start false, and their setters are private, so nothing outside this
            // class can change them.
            SetExtraFlagOne(false);
            SetExtraFlagThree(false);
            SetExtraFlagFour(false);
            SetExtraFlagTwo(false);
        }

        public bool GetExtraFlagOne() => _extraFlagOne;
        private void SetExtraFlagOne(bool value) => _extraFlagOne = value;
        public bool GetExtraFlagTwo() => _extraFlagTwo;
        private void SetExtraFlagTwo(bool value) => _extraFlagTwo = value;
        public bool GetExtraFlagThree() => _extraFlagThree;
        private void SetExtraFlagThree(bool value) => _extraFlagThree = value;
        public bool GetExtraFlagFour() => _extraFlagFour;
        private void SetExtraFlagFour(bool value) => _extraFlagFour = value;
    }
}

namespace EchoCommands
{
    internal class EchoMessage : BaseAc825ProtocolMessage
    {
        public EchoMessage(int address, int ticket, int frameType)
            : base(address, ticket, frameType)
        {
            Command = (AC215Commands)0x82;
            // The reply is expected under the same code as the request.
            ExpectedResponse = (AC215Commands)0x82;
            Data = new byte[2];
        }
    }
}
