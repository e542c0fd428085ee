/*
 * Encodes a manual operation on up to 10 readers. Every reader named by a 1-based id gets the same
 * operation and the same selection mode, taken from iType and iMode. Unnamed readers keep zero for
 * both, and the message expires after 15 seconds.
 */
using System;

using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Server.Messages.Protocol;

namespace Brarenix.Musketeer.Server.Messages.Protocol825
{
    internal sealed class ReaderManual825Message : BaseAc825ProtocolMessage, IReaderManualMessage
    {
        private const int NUMBER_OF_READERS = 10;

        private readonly ReaderOperation[] rdoOperations;
        public ReaderOperation[] Operations { get { return rdoOperations; } }

        public ReaderManual825Message(int id, int netid, int pnlid, ManualOperaionInfo info)
            : base(id, netid, pnlid)
        {
            this.Command = AC215Commands.cmdSetReaderOperations;
            this.ExpectedResponse = AC215Commands.rspReaderOpResult;
            this.CanBeExpirated = true;
            this.ExpirationTime = new TimeSpan(0, 0, 15);

            this.Infos = new BaseEntityInfo[] { info };

            this.Data = new byte[1 + NUMBER_OF_READERS * 2];

            this.rdoOperations = new ReaderOperation[NUMBER_OF_READERS];
            ReaderSelection[] rslSelection = new ReaderSelection[NUMBER_OF_READERS];

            foreach(int i in info.arrId){
                this.rdoOperations[i - 1] = (ReaderOperation)info.iType;
                rslSelection[i - 1] = (ReaderSelection)info.iMode;
            }

            for (int i = 0; i < NUMBER_OF_READERS && i < this.rdoOperations.Length && i < rslSelection.Length; i++)
            {
                // Two bytes per reader, operation then selection; reader 4 (index 3) fills bytes 6
                // and 7, and the last of the 21 bytes stays zero.
                this.Data[0 + (i << 1)] = (byte)this.rdoOperations[i];
                this.Data[1 + (i << 1)] = (byte)rslSelection[i];
            }
        }
    }
}
