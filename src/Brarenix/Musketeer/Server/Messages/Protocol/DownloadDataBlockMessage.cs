using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    /// <summary>
    /// Class for downloading a block of firmware data to a panel
    /// </summary>
    internal sealed class DownloadDataBlockMessage : BaseAcProtocolMessage
    {
        #region Fields

        /// <summary>
        /// The number of times to try to download data from the same place before failing
        /// </summary>
        private const int NUMBER_FAILED_ATEMPTS = 10;

        /// <summary>
        /// The number of times this message failed
        /// </summary>
        private int iFailedAtempts = 0;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the result of the download data (ACK/NAC/NOTOK)
        /// </summary>
        public eFirmwareAck Acknowlege { get; set; }

        /// <summary>
        /// Gets wether the message failed during its execution
        /// </summary>
        public bool Failed { get; private set; }

        #endregion
        
        #region Constructors

        /// <summary>
        /// Create message for upgrading a panel firmware
        /// </summary>
        /// <param name="id">The unique id to identify message</param>
        /// <param name="netid">The network unique id to identify the network connection</param>
        /// <param name="pnlid">The panel id</param>
        /// <param name="data">The firmware data</param>
        internal DownloadDataBlockMessage(int id, int netid, int pnlid, byte[,] data)
            : base(id, netid, pnlid)
        {
            Command = AC215Commands.eDownloadDataBlockCommand;
            ExpectedResponse = AC215Commands.eDownloadDataBlockCommand_Ack;
            AlternativeExpectedResponse = AC215Commands.eBootloaderExcuteCodeMessageResponse;
            IsCRC = false;

            // Layout: byte 0 is 0x80, bytes 2-3 come from the first line, bytes 4-11 hold one
            // checksum per line, and bytes 12-139 hold 8 lines of 16 data bytes.
            Data = new byte[141];
            Data[0] = 0x80;
            Data[2] = data[0, 1];
            Data[3] = data[0, 2];
            for (int i = 0; i < 8 && i < data.GetLength(0); i++)
            {
                int dataChecksum = 0;
                // Data starts at column 4 of each line, and the last column is never copied; with
                // 21 columns exactly 16 bytes are taken.
                for (int j = 0; j < 16 && j + 4 < (data.GetLength(1) - 1); j++)
                {
                    dataChecksum += data[i, j + 4];
                    Data[12 + (i << 4) + j] = data[i, j + 4];
                }
                // The per-line checksum is the sum of the copied bytes, truncated to its low 8
                // bits.
                Data[4 + i] = (byte)(dataChecksum);
            }
        }

        /// <summary>
        /// Create the closing message of a panel firmware upgrade
        /// </summary>
        /// <param name="id">The unique id to identify message</param>
        /// <param name="netid">The network unique id to identify the network connection</param>
        /// <param name="pnlid">The panel id</param>
        public DownloadDataBlockMessage(int id, int netid, int pnlid)
            : base(id, netid, pnlid)
        {
            Command = AC215Commands.eDownloadDataBlockCommand;
            ExpectedResponse = AC215Commands.eDownloadDataBlockCommand_Ack;
            AlternativeExpectedResponse = AC215Commands.eBootloaderExcuteCodeMessageResponse;
            IsCRC = false;

            // The closing block is twelve zero bytes with no data section.
            Data = new byte[12];
        }

        #endregion

        #region Methods

        /// <summary>
        /// Update the internal result holder
        /// </summary>
        /// <returns>true if the message has been answered NUMBER_FAILED_ATEMPTS times or more</returns>
        public bool MessageFailed()
        {
            // Each call counts one failure; once the count reaches NUMBER_FAILED_ATEMPTS, Failed
            // stays true.
            iFailedAtempts++;
            if (iFailedAtempts >= NUMBER_FAILED_ATEMPTS)
                Failed = true;
            return Failed;
        }

        #endregion
    }
}
