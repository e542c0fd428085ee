/*
 * Encodes one door's lock configuration. The public constructor turns a DoorInfo into an options
 * byte and four minute-and-second timers, then chains to the private constructor that writes them
 * into the 17-byte payload. It records the door in Infos only after that constructor has run.
 */
using System;

using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.Protocol825
{
    internal sealed class Update825DoorConfigurationsMessage : BaseAc825ProtocolMessage, IUpdateDoorConfigurationsMessage
    {
        private readonly int iDoorNum;
        public int DoorNum { get { return iDoorNum; } }

        /// <summary>
        /// Options are summed: wAutoRelock as is, 4 for first delay, 16 when REX is off, 32 for
        /// polarity. Relock 1 with first delay and no REX gives 21; the bits stay apart only while
        /// wAutoRelock is below 4.
        /// </summary>
        public Update825DoorConfigurationsMessage(int id, int netid, int pnlid, DoorInfo door)
            : this(id, netid, pnlid, door.wDoorNumber - 1,
            (byte)((int)door.wAutoRelock + (door.bFirstDelay ? 4 : 0) + (door.bRex ? 0 : 16) + (door.bPolarity ? 32 : 0)),
            new TimeSpan(0, door.dtStrike.Minute, door.dtStrike.Second),
            new TimeSpan(0, door.dtStrikeExtended.Minute, door.dtStrikeExtended.Second),
            new TimeSpan(0, door.dtHeldAlert.Minute, door.dtHeldAlert.Second),
            new TimeSpan(0, door.dtForced.Minute, door.dtForced.Second),
            door.bHeldAlert, door.bForced)
        {
            this.Infos = new BaseEntityInfo[] { door };
        }

        private Update825DoorConfigurationsMessage(int id, int netid, int pnlid, int doornum, byte options, TimeSpan open, TimeSpan extopen, TimeSpan heldopen, TimeSpan forceopen, bool helden, bool forceden)
            : base(id, netid, pnlid)
        {
            this.Command = AC215Commands.cmdPanelLockDoor;
            this.ExpectedResponse = AC215Commands.rspLockDoorResult;

            this.iDoorNum = doornum;

            this.Data = new byte[1 + 16];
            // Door numbers are zero-based here; bytes 0, 2, 10, 11, 14 and 16 are never written
            // and stay zero.
            this.Data[1] = (byte)doornum;
            this.Data[3] = options;

            this.Data[4] = (byte)open.Minutes;
            this.Data[5] = (byte)open.Seconds;
            this.Data[6] = (byte)extopen.Minutes;
            this.Data[7] = (byte)extopen.Seconds;
            this.Data[8] = (byte)heldopen.Minutes;
            this.Data[9] = (byte)heldopen.Seconds;

            this.Data[12] = (byte)forceopen.Minutes;
            this.Data[13] = (byte)forceopen.Seconds;
            // Held-open alert enable is bit 0 and forced alert enable is bit 2.
            this.Data[15] = (byte)((helden ? 1 : 0) + (forceden ? 4 : 0));
        }
    }
}
