using System;
using System.Linq;
using Brarenix.Musketeer.Server.Messages.Common;
using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;

namespace Brarenix.Musketeer.Server.Messages.Protocol825
{
    /// <summary>
    /// Base for AC-825 frames. Besides the AC-215 base it carries the ticket the frame is sent
    /// under, the retry and NACK counters the network keeps per message, and its own frame layout
    /// (CreateMessage). CRC stays on, as BaseAcProtocolMessage sets it.
    /// </summary>
    public abstract class BaseAc825ProtocolMessage : BaseAcProtocolMessage
    {
        /// <summary>
        /// Header bytes before the payload.
        /// </summary>
        protected const int HEADER_SIZE = 11;

        /// <summary>
        /// Length of a ticket in bytes.
        /// </summary>
        protected const int TICKET_SIZE = 16;

        /// <param name="id">id of the message(MessageId); answers pass the sequence number they answer</param>
        /// <param name="netid">the id of the network</param>
        /// <param name="pnlid">hardware id of the panel, 1 for the AC-825 itself</param>
        protected BaseAc825ProtocolMessage(int id, int netid, int pnlid)
            : base(id, netid, pnlid)
        {
            BaseTicket = false;
            NackCount = 0;
            PossibleTimeouts = 0;
        }

        /// <summary>
        /// The AC-825 extension type. It is kept in the frame flags, which GetMessage hands to
        /// CreateMessage as w825.
        /// </summary>
        internal PanelTypeAC825 PanelTypeAC825
        {
            get { return (PanelTypeAC825)GetFlags(); }
            set { SetFlags((AcTypeCode)value); }
        }

        /// <summary>
        /// Checks the hardware code an AC-825 answer reports for a panel and sets the panel's model
        /// from it: for the AC-825 itself the low bits of its type byte, 0 to 3 for AC_8250_25 to
        /// AC_8265_28; for an extension the low nibble of its record, 1 to 4 for Ext_AC825_D to
        /// Ext_AC825_P (PanelTypeAC825). Any other code leaves the model and fails. The AC-825
        /// reports no IO/DO board, so board is not read.
        /// </summary>
        public override bool ValidUploadDataHardware(int hard, int board, BasePanelInfo panUpl)
        {
            if (panUpl is PanelExt825Info)
            {
                if (hard < (int)PanelTypeAC825.Ext825_D805 || hard > (int)PanelTypeAC825.Ext825_P805)
                    return false;
                panUpl.wACType = (eACType)((int)eACType.Ext_AC825_D + hard - (int)PanelTypeAC825.Ext825_D805);
                return true;
            }
            if (hard < 0 || hard > eACType.AC_8265_28 - eACType.AC_8250_25)
                return false;
            panUpl.wACType = (eACType)((int)eACType.AC_8250_25 + hard);
            return true;
        }

        /// <summary>
        /// The run ticket the frame is sent under. Null sends it under the base key.
        /// </summary>
        public byte[] Ticket { get; set; }

        /// <summary>
        /// Set on messages that go out before a run ticket is known (firmware request, bootloader
        /// and firmware download). Their answers are taken without a ticket check.
        /// </summary>
        public bool BaseTicket { get; protected set; }

        /// <summary>
        /// NACKs received in a row for this message.
        /// </summary>
        public int NackCount { get; set; }

        /// <summary>
        /// Unanswered sends still allowed before the message is given up.
        /// </summary>
        public int PossibleTimeouts { get; set; }

        /// <summary>
        /// The key of messages sent without a run ticket: 16 zero bytes, the same as a panel that
        /// reports no ticket. A new array on each call.
        /// </summary>
        public static byte[] GenerateBaseKey()
        {
            return new byte[TICKET_SIZE];
        }

        /// <summary>
        /// The one-byte code of a ticket that travels in the frame header: the low 8 bits of the
        /// sum of its bytes. The base key gives 0.
        /// </summary>
        internal static byte GetTicketCode(byte[] ticket)
        {
            return (byte)(ticket.Sum(b => (int)b) & 255);
        }

        /// <summary>
        /// A user or code slot as the panel reads it: 3 bytes, high byte first. Higher bits are
        /// dropped; 0x012345 gives 01 23 45.
        /// </summary>
        protected static byte[] SlotToArray(int slot)
        {
            return new[] { (byte)((slot >> 16) & 255), (byte)((slot >> 8) & 255), (byte)(slot & 255) };
        }

        /// <summary>
        /// Writes the enabled links into Data from offset, in priority order, one 10-byte record
        /// each while a whole record fits: event, destination type, destination, operation, time
        /// zone (0-based), alarm, timer minutes and seconds, PTZ preset, and 1 for a global output.
        /// As in the AC-215 message, a global output keeps its destination fields zero unless its
        /// operation is APB.
        /// </summary>
        protected void LinksPanelPerSource(LinksPanelInfo[] links, int offset)
        {
            foreach (LinksPanelInfo link in links.Where(l => l.bEnabled).OrderBy(l => l.iPriority))
            {
                if (offset + 10 > Data.Length)
                    break;
                Data[offset] = (byte)link.eEvent;
                if (!link.bGlobalOutput || link.eOperation == eOperationLink.APB)
                {
                    Data[offset + 1] = (byte)link.eDestinationType;
                    Data[offset + 2] = link.wDestination;
                    Data[offset + 3] = (byte)link.eOperation;
                }
                Data[offset + 4] = (byte)(link.IdTimeZone - 1);
                Data[offset + 5] = (byte)(link.bAlarm ? 1 : 0);
                Data[offset + 6] = (byte)link.dtTime.Minute;
                Data[offset + 7] = (byte)link.dtTime.Second;
                Data[offset + 8] = link.wPTZPresetPozition;
                Data[offset + 9] = (byte)(link.bGlobalOutput ? 1 : 0);
                offset += 10;
            }
        }

        /// <summary>
        /// AC-825 frame, Data plus 13 bytes:
        ///  0-3  FF FF FF 55
        ///  4    length of Data, the payload (the low 8 bits)
        ///  5    hardware id of the panel (destId); a panel puts its own id here
        ///  6    ticket code of Ticket, or of the base key when Ticket is null (GetTicketCode)
        ///  7    panel type: PanelType (destSys) in the low nibble, 0x10 set when PanelTypeAC825
        ///       (w825) is not AC825
        ///  8    frame form, 0 here
        ///  9    sequence number (ver)
        ///  10   command
        ///  11   Data
        ///  then the CRC (GetCRC) of bytes 4 to the end of Data, high byte first.
        /// A panel answers in the same form. On its own connection it may also send the event
        /// form (byte 8 = 1), which has 6 more header bytes after byte 8: byte 9 holds the high 8
        /// bits of the payload length and bytes 10 to 14 are 0, so the sequence number, command and
        /// payload sit at 15, 16 and 17 (see Ac825ByteBuffer). srcSys and srcId are not sent.
        /// </summary>
        protected override byte[] CreateMessage(byte destSys, byte destId, byte srcSys, byte srcId, byte ver, byte cmd, byte w825 = 0)
        {
            byte[] array = new byte[this.Data.Length + HEADER_SIZE + 2];

            array[0] = 255;
            array[1] = 255;
            array[2] = 255;
            array[3] = 85;
            array[4] = (byte)this.Data.Length;
            array[5] = destId;
            array[6] = GetTicketCode(this.Ticket ?? GenerateBaseKey());
            array[7] = (byte)((destSys & 0x0F) | (w825 != 0 ? 0x10 : 0));
            array[8] = 0;
            array[9] = ver;
            array[10] = cmd;
            // The length byte keeps only the low 8 bits. A longer payload is logged and the frame
            // is still built, as for AC-215 frames.
            if (this.Data.Length > 255)
            {
                RILCommonDebug.ErrorLog(new Exception("CreateMessage Data Length = " + this.Data.Length + " > 255 for command: " + (AC215Commands)cmd), true);
            }
            Array.ConstrainedCopy(this.Data, 0, array, HEADER_SIZE, this.Data.Length);
            ushort crc = BaseProtocolMessage.GetCRC(array, 4, this.Data.Length + HEADER_SIZE - 4);
            array[array.Length - 2] = (byte)((int)(crc >> 8) & 255);
            array[array.Length - 1] = (byte)((int)crc & 255);
            return array;
        }
    }
}
