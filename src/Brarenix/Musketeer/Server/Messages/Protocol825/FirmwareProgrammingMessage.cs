/*
 * Turns the text of an Intel HEX firmware file into an ordered chain of linked messages for
 * programming an AC-825 panel. The chain is a bootloader start message, then one
 * DownloadDataBlockMessage per eight hex lines, then a final empty data block. TotalMessageCount
 * records the chain length, so 20 data lines plus the end-of-file record give 1 + 3 + 1 = 5
 * messages.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Server.Messages.Protocol825;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;

namespace Brarenix.Musketeer.Server.Messages.Protocol825
{
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    internal sealed class FirmwareProgrammingMessage : LinkedMessage, IFirmwareProgrammingMessage
    {
        private readonly int iMessageCount;
        internal int TotalMessageCount { get { return iMessageCount; } }

        public FirmwareProgrammingMessage(int id, int netid, string data, int pnlid) : base(id, netid, pnlid)
        {
            Priority = MessagesPriority.LinkedMessagePriority(eLinkedMessages.ProgramAC825);
            BaseTicket = true;
            lstLinkedMessages.Add(new StartBootloaderProgramMessage(0, netid, pnlid));

            // Trimming first drops trailing line breaks, so the last split element is the final
            // record. Removing \r and the ':' start codes leaves plain hex digits on each line.
            var s = new System.Text.StringBuilder(data.Trim()).Replace("\r", "").Replace(":", "");
            var lines = s.ToString().Split('\n');
            // Only a trailing end-of-file record is excluded. Empty input still yields one line,
            // and so one all-zero block.
            var totalLines = lines.Length - (lines[lines.Length - 1].Equals("00000001FF",
                StringComparison.CurrentCultureIgnoreCase) ? 1 : 0);
            var prefix = 0x0800;
            var changePrefix = false;

            for (var j = 0; j < totalLines; j += 8)
            {
                var temp = new byte[8, 21];
                for (var i = 0; i < 8 && i + j < totalLines; i++) // where i contains the data that has been read from the line
                {
                    // Each pair of hex digits becomes one byte, up to 21 per line; byte.Parse
                    // throws on non-hex text, which aborts construction.
                    for (var k = 0; k < lines[i + j].Length && (k >> 1) < temp.GetLength(1); k += 2)//where temp contains i-array
                    {
                        temp[i, k >> 1] = byte.Parse(lines[i + j].Substring(k, 2), System.Globalization.NumberStyles.HexNumber);
                        // A line starting with 10FFF0 makes the prefix advance by one after the
                        // current block is added, so later blocks carry the next prefix.
                        if (lines[i + j].StartsWith("10FFF0"))
                        {
                            changePrefix = true;
                        }
                    }
                }
                lstLinkedMessages.Add(new DownloadDataBlockMessage(0, netid, temp, prefix, pnlid));
                if (changePrefix)
                {
                    prefix++;
                    changePrefix = false;
                }
            }
            // This terminating empty block closes the chain.
            lstLinkedMessages.Add(new DownloadDataBlockMessage(0, netid, pnlid));
            iMessageCount = lstLinkedMessages.Count;
        }
    }
}
