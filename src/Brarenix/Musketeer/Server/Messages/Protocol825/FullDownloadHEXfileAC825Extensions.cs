/*
 * Builds the linked message chain for loading a hex file onto AC-825 extensions. The chain is a
 * version request, then one DownloadHEXfileAC825Extensions block per eight hex lines, then a frame
 * carrying the firmware version. Parsing matches FirmwareProgrammingMessage: a trailing
 * end-of-file record is dropped, hex digit pairs become bytes, and the prefix starts at 0x0800 and
 * advances after any block containing a line starting with 10FFF0. ExtensionsId keeps the caller's
 * array as passed.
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
    internal sealed class FullDownloadHEXfileAC825Extensions : LinkedMessage, IFullDownloadHEXfileAC825Extensions
    {
        private readonly int iMessageCount;
        private bool bHEXFileVersionCorrect;
        internal int TotalMessageCount { get { return iMessageCount; } }
        internal int[] ExtensionsId { get; private set; }

        public FullDownloadHEXfileAC825Extensions(int id, int netid, string data, int pnlid, int[] extId, string firmwareVersion) : base(id, netid, pnlid)
        {
            Priority = MessagesPriority.LinkedMessagePriority(eLinkedMessages.ProgramAC825Extensions);
            BaseTicket = true;
            ExtensionsId = extId;
            // The version request is given the same firmwareVersion, so its reply can be compared
            // against it.
            lstLinkedMessages.Add(new RequestVersionOfHEXFile805Extension(
                0, netid, pnlid, firmwareVersion));
            var s = new System.Text.StringBuilder(data.Trim()).Replace("\r", "").Replace(":", "");
            var lines = s.ToString().Split('\n');
            var totalLines = lines.Length - (lines[lines.Length - 1].Equals("00000001FF", 
                StringComparison.CurrentCultureIgnoreCase) ? 1 : 0);
            var prefix = 0x0800;
            var changePrefix = false;

            // j steps by eight lines; for example, 17 lines give blocks at j=0, 8 and 16, and the
            // last block holds one line and seven zero rows.
            for (var j = 0; j < totalLines; j += 8)
            {
                var temp = new byte[8, 21];
                for (var i = 0; i < 8 && i+j < totalLines; i++) // where i contains the data that has been read from the line
                {
                    for (var k = 0; k < lines[i+j].Length && (k>>1) < temp.GetLength(1); k += 2)//where temp contains i-array
                    {
                        temp[i, k >> 1] = byte.Parse(lines[i + j].Substring(k, 2), System.Globalization.NumberStyles.HexNumber);
                        if (lines[i + j].StartsWith("10FFF0"))
                        {
                            changePrefix = true;
                        }
                    }
                }
                lstLinkedMessages.Add(new DownloadHEXfileAC825Extensions(0, netid, temp, prefix, pnlid));
                if(changePrefix)
                {
                    prefix++;
                    changePrefix = false;
                }
            }
            lstLinkedMessages.Add(new DownloadHEXfileAC825Extensions(0, netid, pnlid, firmwareVersion));
            // The count includes the version request and the final version frame as well as the
            // data blocks.
            iMessageCount = lstLinkedMessages.Count;
        }
    }
}
