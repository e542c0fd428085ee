/*
 * Acknowledgement message for firmware transfer. It sends NVM_ACK without CRC and with a 12-byte
 * data buffer, and accepts NVM_DATA or NVM_FORMAT as the reply. CheckTimeout counts its calls and
 * reports done once ten are reached.
 */
using Brarenix.Musketeer.Server.Messages.Common;
using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Shared;


namespace FirmwareAck
{
    internal sealed class IFirmwareAckHandler : BaseAcProtocolMessage
    {
        const int NUMBER_OF_RETRIES = 10;

        int counter;

        eFirmwareAck answer;
        public eFirmwareAck GetFirmwareAck() { return answer; }
        public void SetFirmwareAck(eFirmwareAck value) { answer = value; }

        bool killMe;
        public bool GetAckReceived() { return killMe; }
        private void SetAckReceived(bool value) { killMe = value; }

        public IFirmwareAckHandler(int id, int netid, int pnlid)
            : base(id, netid, pnlid)
        {
            Command = AC215Commands.NVM_ACK;
            ExpectedResponse = AC215Commands.NVM_DATA;
            AlternativeExpectedResponse = AC215Commands.NVM_FORMAT;

            IsCRC = false;
            Data = new byte[12];
        }
        
        public bool CheckTimeout()
        {
            // Calls one to nine return false; the tenth and every later call return true, since
            // the flag is only ever set to true.
            counter++;
            if (counter >= NUMBER_OF_RETRIES)
                SetAckReceived(true);

            return GetAckReceived();
        }
    }
}
