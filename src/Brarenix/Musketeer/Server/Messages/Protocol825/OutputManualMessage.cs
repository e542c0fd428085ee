/*
 * Encodes a manual operation on the panel's 32 outputs, with a timer per output. Selected outputs,
 * named by 1-based ids, get the requested operation type and the minute and second of dtTime; the
 * hour and the date are dropped. The message expires after 15 seconds.
 */
using System;

using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Server.Messages.Protocol;

namespace Brarenix.Musketeer.Server.Messages.Protocol825
{
    internal sealed class OutputManualMessage : BaseAc825ProtocolMessage, IOutputManualMessage
    {
        private const int NUMBER_OF_OUTPUTS = 32;

        private readonly OutputOperation[] ouoOperations;
        public OutputOperation[] Operations { get { return ouoOperations; } }

        public OutputManualMessage(int id, int netid, int pnlid, ManualOperaionInfo info)
            : base(id, netid, pnlid)
        {
            this.Command = AC215Commands.cmdSetOutputOperations;
            this.ExpectedResponse = AC215Commands.rspOutputOpResult;
            this.CanBeExpirated = true;
            this.ExpirationTime = new TimeSpan(0, 0, 15);

            this.Infos = new BaseEntityInfo[] { info };

            this.Data = new byte[1 + NUMBER_OF_OUTPUTS * 4];

            this.ouoOperations = new OutputOperation[NUMBER_OF_OUTPUTS];
            foreach (int i in info.arrId)
            {
                this.ouoOperations[i - 1].OpType = (OutputOperationType)info.iType;
                this.ouoOperations[i - 1].TimerMinutes = (byte)info.dtTime.Minute;
                this.ouoOperations[i - 1].TimerSeconds = (byte)info.dtTime.Second;
            }

            for (int i = 0; i < NUMBER_OF_OUTPUTS && i < this.ouoOperations.Length; i++)
            {
                // Each output takes four bytes: type, an unwritten zero byte, minutes, seconds.
                // Output 3 (index 2) fills bytes 8, 10 and 11, and the last of the 129 bytes stays
                // zero.
                this.Data[0 + (i << 2)] = (byte)this.ouoOperations[i].OpType;
                this.Data[2 + (i << 2)] = (byte)this.ouoOperations[i].TimerMinutes;
                this.Data[3 + (i << 2)] = (byte)this.ouoOperations[i].TimerSeconds;
            }
        }
    }
}
