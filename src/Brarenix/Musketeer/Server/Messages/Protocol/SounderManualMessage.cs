/*
 * Builds a manual sounder control command that may expire unanswered. Both constructors fill a
 * four-byte payload: the operation type, a byte left at zero, then timer minutes and seconds. The
 * second constructor takes type and timer from an operation record and keeps that record in Infos.
 */
using System;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    internal sealed class SounderManualMessage : BaseAcProtocolMessage
    {
        readonly SoundOperationType sotOpType;
        public SoundOperationType OperationType { get { return sotOpType; } }

        readonly TimeSpan tspTimerSpan;
        public TimeSpan TimerSpan { get { return tspTimerSpan; } }

        public SounderManualMessage(int id, int netid, int pnlid, SoundOperationType op, TimeSpan tmr)
            : base(id, netid, pnlid)
        {
            Command = AC215Commands.AC215_MSGctrl_Sounder;
            ExpectedResponse = AC215Commands.AC215_MSGcmd_panel_conf_rep;

            CanBeExpirated = true;
            // A direct request may wait 15 seconds before it expires; the record-based constructor
            // allows only 8.
            ExpirationTime = new TimeSpan(0, 0, 15);

            sotOpType = op;
            tspTimerSpan = tmr;

            Data = new byte[4];
            Data[0] = (byte)op;
            // Only Minutes and Seconds are sent, so hours are dropped: 1 h 2 min 3 s goes out as 2
            // and 3.
            Data[2] = (byte)tmr.Minutes;
            Data[3] = (byte)tmr.Seconds;
        }

        public SounderManualMessage(int id, int netid, int pnlid, ManualOperaionInfo info)
            : base(id, netid, pnlid)
        {
            Command = AC215Commands.AC215_MSGctrl_Sounder;
            ExpectedResponse = AC215Commands.AC215_MSGcmd_panel_conf_rep;

            CanBeExpirated = true;
            ExpirationTime = new TimeSpan(0, 0, 8);

            Infos = new[] { info };

            sotOpType = (SoundOperationType)info.iType;
            tspTimerSpan = new TimeSpan(0, info.dtTime.Minute, info.dtTime.Second);

            Data = new byte[4];
            Data[0] = (byte)sotOpType;
            Data[2] = (byte)tspTimerSpan.Minutes;
            Data[3] = (byte)tspTimerSpan.Seconds;
        }
    }
}
