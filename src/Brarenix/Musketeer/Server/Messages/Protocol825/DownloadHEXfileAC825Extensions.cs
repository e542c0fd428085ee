/*
 * Builds PROGRAM_AC825_EXTENSION_MESSAGE frames for sending a hex file to panel extensions, each
 * expecting PROGRAM_AC825_EXTENSION_RESPONSE. One constructor packs up to eight parsed hex lines
 * and one builds an empty 12-byte frame. The third carries a firmware version string.
 * FullDownloadHEXfileAC825Extensions uses the first and the third.
 */
using System.Diagnostics.CodeAnalysis;
using Brarenix.Musketeer.Server.Messages.Protocol825;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;

namespace Brarenix.Musketeer.Server.Messages.Protocol825
{
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    internal sealed class DownloadHEXfileAC825Extensions : BaseAc825ProtocolMessage
    {
        public eFirmwareAck Acknowlege { get; set; }

        /// <summary>
        /// Uses the same layout as DownloadDataBlockMessage's data frame: 0x80, the prefix
        /// big-endian, the first row's address, eight checksums at 5..12 and 128 data bytes from
        /// 13. The 142nd byte stays zero.
        /// </summary>
        internal DownloadHEXfileAC825Extensions(int id, int netid, byte[,] data, int prefix, int pnlid) : base(id, netid, pnlid)
        {
            Command = AC215Commands.PROGRAM_AC825_EXTENSION_MESSAGE;
            ExpectedResponse = AC215Commands.PROGRAM_AC825_EXTENSION_RESPONSE;
            BaseTicket = true;
            Data = new byte[142];
            Data[0] = 0x80;
            Data[1] = (byte)((prefix >> 8) & 0xFF);
            Data[2] = (byte)((prefix) & 0xFF);
            Data[3] = data[0, 1];
            Data[4] = data[0, 2];

            for (int j = 0; j < 8 && j < data.GetLength(0); j++)
            {
                var chksm = 00;
                for (var i = 0; i < 16 && i + 4 < data.GetLength(1) - 1; i++)
                {
                    chksm += data[j, i + 4];
                    // Row j, byte i lands at 13 + 16j + i, so with j=7 and i=15 the last index
                    // written is 140.
                    Data[13 + (j << 4) + i] = data[j, i + 4];
                }
                Data[5 + j] = (byte)chksm;
            }
        }

        public DownloadHEXfileAC825Extensions(int id, int netid, int pnlid) : base(id, netid, pnlid)
        {
            Command = AC215Commands.PROGRAM_AC825_EXTENSION_MESSAGE;
            ExpectedResponse = AC215Commands.PROGRAM_AC825_EXTENSION_RESPONSE;
            BaseTicket = true;
            Data = new byte[12];
        }

        /// <summary>
        /// Data[5..12] receive at most eight ASCII bytes of the version; longer versions are cut
        /// off, and bytes 0-4 and 13 stay zero. For example, "2.10" fills Data[5..8].
        /// </summary>
        public DownloadHEXfileAC825Extensions(int id, int netid, int pnlid, string firmwareVersion) : base(id, netid, pnlid)
        {
            Command = AC215Commands.PROGRAM_AC825_EXTENSION_MESSAGE;
            ExpectedResponse = AC215Commands.PROGRAM_AC825_EXTENSION_RESPONSE;
            BaseTicket = true;
            Data = new byte[5 + 9];
            var s = System.Text.Encoding.ASCII.GetBytes(firmwareVersion);
            for (var i = 5; i < firmwareVersion.Length + 5 && i < 13; i++)
            {
                Data[i] = s[i - 5];
            }
        }
    }
}
