/*
 * Builds DOWNLOAD_FIRMWARE frames: one form carries up to eight parsed hex-file lines and the
 * other is an empty terminator. Each message also counts its own failed send attempts.
 * FirmwareProgrammingMessage creates these in sequence, and either ACK or FIRMWARE_CONTINUE is
 * accepted as the reply.
 */
using System.Diagnostics.CodeAnalysis;
using Brarenix.Musketeer.Server.Messages.Protocol825;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;

namespace Brarenix.Musketeer.Server.Messages.Protocol825
{
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    internal sealed class DownloadDataBlockMessage : BaseAc825ProtocolMessage
	{	
        private const int NUMBER_FAILED_ATEMPTS = 10;				// maksimum 10 gresaka
        /// <summary>
        /// Counts MessageFailed calls; Failed turns true on the tenth call and stays true
        /// afterwards.
        /// </summary>
        private int iFailedAtempts = 0;
        public eFirmwareAck Acknowlege { get; set; }				// ovde se cuva izlaz od strane AC 
        public bool Failed { get; private set; }

        /// <summary>
        /// Each row of data is one hex line as bytes: column 0 is the byte count, 1-2 the address
        /// and 4-19 the data. Payload layout: Data[0]=0x80, Data[1..2] the prefix high and low
        /// bytes, Data[3..4] the first row's address, Data[5..12] eight row checksums,
        /// Data[13..140] eight rows of 16 data bytes.
        /// </summary>
        internal DownloadDataBlockMessage(int id, int netid, byte[,] data, int prefix, int pnlid) : base(id, netid, pnlid)
		{
            Command = AC215Commands.DOWNLOAD_FIRMWARE;
            ExpectedResponse = AC215Commands.ACK;
            AlternativeExpectedResponse = AC215Commands.FIRMWARE_CONTINUE;
			BaseTicket = true;
			Data = new byte[5 + 8 + 8 * 16];
			Data[0] = 0x80;
            Data[1] = (byte)((prefix>>8) & 0xFF);
            Data[2] = (byte)((prefix) & 0xFF);
            Data[3] = data[0,1];
            Data[4] = data[0, 2];

            for (int j = 0; j < 8 && j < data.GetLength(0); j++)
            {
                // The checksum is the low byte of the sum of the row's 16 copied bytes. As an
                // example, row j=2, byte i=3 is stored at 5+8+32+3 = Data[48].
                int chksm = 00;
                for (int i = 0; i < 16 && i + 4 < data.GetLength(1) - 1; i++)
                {
                    chksm += data[j, i + 4];
                    Data[5 + 8 + (j << 4) + i] = data[j, i + 4];
                }
                Data[5 + j] = (byte)chksm;
            }
		}

		/// <summary>
		/// Empty 12-byte frame sent after all data blocks to end the download.
		/// </summary>
		public DownloadDataBlockMessage(int id, int netid, int pnlid) : base(id, netid, pnlid)
		{
            Command = AC215Commands.DOWNLOAD_FIRMWARE;
            ExpectedResponse = AC215Commands.ACK;
            AlternativeExpectedResponse = AC215Commands.FIRMWARE_CONTINUE;
			BaseTicket = true;
			Data = new byte[12];
		}

        public bool MessageFailed()
        {
            ++iFailedAtempts;
            if (iFailedAtempts >= NUMBER_FAILED_ATEMPTS)
                Failed = true;
            return Failed;
        }
    }
}
