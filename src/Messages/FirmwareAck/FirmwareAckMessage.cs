/*
 * Firmware acknowledgement message. The constructor sets the factory-default-parameters command
 * and accepts either its reply or a firmware-update reply. It also turns off CRC and allocates a
 * 12-byte payload. Callers store the received acknowledgement through SetFirmwareAck. CountAttempt
 * counts tries and forces the acknowledged flag to true once ten are reached.
 */
using System.ComponentModel;
using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Shared.ACEntities;
using adRiJK5GPiGP4n8FGu2;

namespace Messages.FirmwareAck
{
    [LicenseProvider(typeof(LicenseKeyProvider))]
    internal sealed class FirmwareAckMessage : BaseAcProtocolMessage
    {
        public FirmwareAckMessage(int networkId, int panelId, int sequence) : base(networkId, panelId, sequence)
        {
            Command = AC215Commands.SetFactoryDefaultPrmMessage;
            ExpectedResponse = AC215Commands.SetFactoryDefaultPrmMessageReply;
            // Either reply code is accepted as the answer to this message.
            AlternativeExpectedResponse = AC215Commands.FirmwareUpdateReply;
            IsCRC = false;
            base.Data = new byte[12];
        }

        private int _attemptCount;

        private const int MaxAttempts = 10;

        public eFirmwareAck FirmwareAck() => _firmwareAck;
        public void SetFirmwareAck(eFirmwareAck firmwareAck) => _firmwareAck = firmwareAck;

        private eFirmwareAck _firmwareAck;

        public bool CountAttempt()
        {
            _attemptCount++;
            // Example: the tenth call makes _attemptCount 10, sets the flag and returns true,
            // while the first nine calls return false.
            if (_attemptCount >= 10)
            {
                SetAcknowledged(true);
            }

            return IsAcknowledged();
        }

        private void SetAcknowledged(bool value) => _isAcknowledged = value;
        public bool IsAcknowledged() => _isAcknowledged;

        private bool _isAcknowledged;
    }
}
