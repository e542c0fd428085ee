/*
 * Encodes a sounder command made of an operation type and a minutes-and-seconds timer. One
 * constructor takes the values directly and sends five bytes with a 15-second expiration. The
 * other reads them from a manual operation request, records it in Infos and sends four bytes with
 * an 8-second expiration. Both write the operation, an unwritten zero byte, minutes, then seconds.
 */
using System;

using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Server.Messages.Protocol;

namespace Brarenix.Musketeer.Server.Messages.Protocol825
{
    internal sealed class SounderManualMessage : BaseAc825ProtocolMessage
    {
        private readonly SoundOperationType sotOpType;
        public SoundOperationType OperationType { get { return sotOpType; } }

        private readonly TimeSpan tspTimerSpan;
        public TimeSpan TimerSpan { get { return tspTimerSpan; } }

        public SounderManualMessage(int id, int netid, SoundOperationType op, TimeSpan tmr, int pnlid)
            : base(id, netid, pnlid)
        {
            this.Command = AC215Commands.cmdSetSounderOperations;
            this.ExpectedResponse = AC215Commands.rspSounderOpResult;
            this.CanBeExpirated = true;
            this.ExpirationTime = new TimeSpan(0, 0, 15);

            this.sotOpType = op;
            this.tspTimerSpan = tmr;

            this.Data = new byte[1 + 4];
            this.Data[0] = (byte)op;
            // TimeSpan.Minutes is the minute component, not the total, so 1:30:05 encodes as 30
            // and 5 and the hour is lost; the fifth byte stays zero.
            this.Data[2] = (byte)tmr.Minutes;
            this.Data[3] = (byte)tmr.Seconds;
        }

        public SounderManualMessage(int id, int netid, ManualOperaionInfo info, int pnlid)
            : base(id, netid, pnlid)
        {
            this.Command = AC215Commands.cmdSetSounderOperations;
            this.ExpectedResponse = AC215Commands.rspSounderOpResult;
            this.CanBeExpirated = true;
            this.ExpirationTime = new TimeSpan(0, 0, 8);

            this.Infos = new BaseEntityInfo[] { info };

            this.sotOpType = (SoundOperationType)info.iType;
            // Only the minute and second of dtTime are kept.
            this.tspTimerSpan = new TimeSpan(0, info.dtTime.Minute, info.dtTime.Second);

            this.Data = new byte[4];
            this.Data[0] = (byte)this.sotOpType;
            this.Data[2] = (byte)this.tspTimerSpan.Minutes;
            this.Data[3] = (byte)this.tspTimerSpan.Seconds;
        }
    }
}
