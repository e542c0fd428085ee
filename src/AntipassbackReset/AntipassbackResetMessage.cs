/*
 * Builds the antipassback-reset request on the 825 protocol base. The constructor sets the
 * command, expects an Ack reply, marks the message as a base ticket and gives it an empty payload.
 * Four flags track pending read, pending write, synchronized and locked state. Callers can only
 * read the flags, and all four start false.
 */
using Brarenix.Musketeer.Server.Messages.Protocol825;
using Brarenix.Musketeer.Shared.ACEntities;

namespace AntipassbackReset
{
    internal class AntipassbackResetMessage : BaseAc825ProtocolMessage
    {
        private bool isPendingRead;
        private bool isPendingWrite;
        private bool isSynchronized;
        private bool isLocked;
        public bool GetIsPendingRead() => isPendingRead;
        private void SetIsPendingRead(bool value) => isPendingRead = value;
        public bool GetIsPendingWrite() => isPendingWrite;
        private void SetIsPendingWrite(bool value) => isPendingWrite = value;
        public bool GetIsSynchronized() => isSynchronized;
        private void SetIsSynchronized(bool value) => isSynchronized = value;
        public bool GetIsLocked() => isLocked;
        private void SetIsLocked(bool value) => isLocked = value;

        public AntipassbackResetMessage(int customerId, int serverId, int collectorId) : base(customerId, serverId,
            collectorId)
        {
            Command = AC215Commands.AntipassbackReset;
            ExpectedResponse = AC215Commands.Ack;
            BaseTicket = true;
            // The payload is a zero-length array rather than null, so the command carries no extra
            // bytes.
            Data = new byte[0];
            SetIsPendingRead(false);
            SetIsSynchronized(false);
            SetIsLocked(false);
            SetIsPendingWrite(false);
        }
    }
}
