using System;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    /// <summary>
    /// Create message for upgrading a panel firmware
    /// </summary>
    internal sealed class FirmwareProgrammingMessage : LinkedMessage, IFirmwareProgrammingMessage
    {
        #region Fields

        /// <summary>
        /// The total number of messages to be sent
        /// </summary>
        private readonly int iMessageCount;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the total number of messages
        /// </summary>
        internal int TotalMessageCount { get { return iMessageCount; } }
        #endregion

        #region Constructors

        /// <summary>
        /// Create message for updating a panel firmware
        /// </summary>
        /// <param name="id">The unique id to identify message</param>
        /// <param name="netid">The network unique id to identify the network connection</param>
        /// <param name="pnlid">The panel id</param>
        /// <param name="data">The firmware data</param>
        public FirmwareProgrammingMessage(int id, int netid, int pnlid, string data)
            : base(id, netid, pnlid)
        {
            Priority = MessagesPriority.LinkedMessagePriority(eLinkedMessages.eUpdateFirmwareMessage);
            IsCRC = false;
            // The bootloader start message always goes first, followed by the data blocks and then
            // the closing block.
            lstLinkedMessages.Add(new StartBootloaderProgramMessage(0, netid, pnlid));

            // Carriage returns and colons are removed so that each line becomes a plain string of
            // hex digit pairs.
            System.Text.StringBuilder sb = new System.Text.StringBuilder(data.Trim()).Replace("\r", "").Replace(":", ""); //split lines and delete end line and :
            string[] str = sb.ToString().Split('\n');
            // A final end-of-file record "00000001FF" is left out of the data blocks.
            int iLength = str.Length - (str[str.Length - 1].Equals("00000001FF", StringComparison.CurrentCultureIgnoreCase) ? 1 : 0);
            for (int x = 0; x < iLength; x += 8)
            {
                byte[,] iData = new byte[8, 21];
                // Lines are grouped eight to a block; the last block can hold fewer lines, and its
                // unused rows stay zero.
                for (int y = 0; y < 8 && y + x < iLength; y++)
                {
                    int i = 0;
                    // Only the first 21 bytes of each line are parsed; an odd-length line throws
                    // from Substring, and non-hex text throws from Byte.Parse.
                    while (i < str[y + x].Length && (i >> 1) < iData.GetLength(1))
                    {
                        iData[y, i >> 1] = Byte.Parse(str[y + x].Substring(i, 2), System.Globalization.NumberStyles.HexNumber);
                        i += 2;
                    }
                }
                lstLinkedMessages.Add(new DownloadDataBlockMessage(0, netid, pnlid, iData));
            }
            lstLinkedMessages.Add(new DownloadDataBlockMessage(0, netid, pnlid));
            // The count includes the bootloader start message and the closing block.
            iMessageCount = lstLinkedMessages.Count;
        }

        #endregion
    }
}
