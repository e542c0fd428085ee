using System;
using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Server.Messages.Protocol825;

namespace Brarenix.Musketeer.Server
{
    /// <summary>
    /// Receive buffer of an AC-825 network, one per connection. It finds the AC-825 frame that
    /// BaseAc825ProtocolMessage.CreateMessage describes, in both forms:
    ///  short form (byte 8 = 0): length at 4, sequence number at 9, command at 10, payload from 11;
    ///  event form (byte 8 = 1): the same first 9 bytes, then byte 9 with the high 8 bits of the
    ///  payload length and bytes 10 to 14 at 0, so sequence number, command and payload sit 6
    ///  bytes further, at 15, 16 and 17. The panel sends its reports in this form.
    /// Both end with the CRC of bytes 4 to the end of the payload, high byte first.
    /// </summary>
    public class Ac825ByteBuffer : ByteBuffer
    {
        /// <summary>
        /// Extra header bytes of the event form.
        /// </summary>
        private const int EVENT_OFFSET = 6;

        private const byte SHORT_FORM = 0;

        private const byte EVENT_FORM = 1;

        /// <summary>
        /// The buffer of the connection the network opens to the panel, which carries the answers
        /// to the network's commands.
        /// </summary>
        public bool IsMainBuffer { get; set; }

        /// <summary>
        /// The buffer of the connection the panel opens, whose frames are the panel's own
        /// requests and reports; each is answered by the network.
        /// </summary>
        public bool AnswerRequired { get; set; }

        /// <summary>
        /// True when the last frame CheckAnswer found is in the event form, so its sequence
        /// number, command and payload sit 6 bytes further.
        /// </summary>
        public bool bEventByffer { get; private set; }

        /// <summary>
        /// The network's check of the CRC, given the frame, its first byte under the CRC (4) and
        /// its last (the end of the payload). Without it the buffer checks the CRC itself.
        /// </summary>
        public Func<byte[], int, int, bool> VerifyChecksum { get; set; }

        /// <summary>
        /// The network's ContinuePooling. The buffer keeps it for the network; it does not call
        /// it.
        /// </summary>
        public Action<bool> ContinuePooling { get; set; }

        /// <summary>
        /// Appends data and looks for the first whole valid AC-825 frame, as the base class does.
        /// A frame is refused and dropped when its form byte is unknown, the reserved bytes of the
        /// event form are not 0, its CRC is wrong, its ticket code (byte 6) is not that of ticket
        /// (checked only when ticket is given), or, when checkNum is set, its sequence number is
        /// not msgNum.
        /// </summary>
        /// <param name="networkId">id of the network, for the log</param>
        /// <returns>position of the frame, or -1 when there is no valid frame yet</returns>
        public int CheckAnswer(byte[] data, bool checkNum, byte msgNum, byte[] ticket, int networkId)
        {
            return FindFrame(data, () => CheckFrame(checkNum, msgNum, ticket, networkId));
        }

        private FrameState CheckFrame(bool checkNum, byte msgNum, byte[] ticket, int networkId)
        {
            if (iCount < HEADER_SIZE)
            {
                return FrameState.Incomplete;
            }
            byte form = arrBuffer[8];
            if (form != SHORT_FORM && form != EVENT_FORM)
            {
                LogRefused("network " + networkId + ", unknown form " + form, HEADER_SIZE);
                return FrameState.Refused;
            }
            int shift = form == EVENT_FORM ? EVENT_OFFSET : 0;
            if (iCount < HEADER_SIZE + shift)
            {
                return FrameState.Incomplete;
            }
            if (shift > 0 && !IsArrayUniform(GetArray(10, EVENT_OFFSET - 1), 0))
            {
                LogRefused("network " + networkId + ", reserved bytes not 0", HEADER_SIZE + shift);
                return FrameState.Refused;
            }
            int length = arrBuffer[4] + (shift > 0 ? arrBuffer[9] << 8 : 0);
            // Last byte under the CRC.
            int end = HEADER_SIZE - 1 + shift + length;
            if (iCount < end + 3)
            {
                return FrameState.Incomplete;
            }
            bool crcOk = VerifyChecksum != null
                ? VerifyChecksum(arrBuffer, 4, end)
                : BaseProtocolMessage.GetCRC(arrBuffer, 4, end - 3) == ((arrBuffer[end + 1] << 8) | arrBuffer[end + 2]);
            if (!crcOk)
            {
                LogRefused("network " + networkId + ", bad CRC", end + 3);
                return FrameState.Refused;
            }
            if (ticket != null && arrBuffer[6] != BaseAc825ProtocolMessage.GetTicketCode(ticket))
            {
                LogRefused("network " + networkId + ", ticket code " + arrBuffer[6] + " instead of " + BaseAc825ProtocolMessage.GetTicketCode(ticket), end + 3);
                return FrameState.Refused;
            }
            if (checkNum && arrBuffer[9 + shift] != msgNum)
            {
                LogRefused("network " + networkId + ", sequence number " + arrBuffer[9 + shift] + " instead of " + msgNum, end + 3);
                return FrameState.Refused;
            }
            bEventByffer = shift > 0;
            iFrameLength = end + 3;
            return FrameState.Valid;
        }
    }
}
