/*
 * Builds a door configuration command from a door record. The public constructor turns the record
 * into a zero-based door number, an options byte and four minute-second timers. It hands them to
 * the private constructor, which lays out the 16-byte payload and keeps the door number for
 * DoorNum.
 */
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    internal sealed class UpdateDoorConfigurationsMessage : BaseAcProtocolMessage, IUpdateDoorConfigurationsMessage
    {
        readonly int iDoorNum;
        public int DoorNum { get { return iDoorNum; } }
        UpdateDoorConfigurationsMessage(int id, int netid, int pnlid, int doornum, byte options, System.TimeSpan open, System.TimeSpan extopen, System.TimeSpan heldopen, System.TimeSpan forceopen, bool helden, bool forceden)
            : base(id, netid, pnlid)
        {
            Command = AC215Commands.AC215_MSGcmd_set_door_conf;
            ExpectedResponse = AC215Commands.AC215_MSGcmd_panel_conf_rep;

            iDoorNum = doornum;

            // Bytes 0, 2, 10, 11 and 14 are never written and stay zero.
            Data = new byte[16];
            Data[1] = (byte)doornum;
            Data[3] = options;
            Data[4] = (byte)open.Minutes;
            Data[5] = (byte)open.Seconds;
            Data[6] = (byte)extopen.Minutes;
            Data[7] = (byte)extopen.Seconds;
            Data[8] = (byte)heldopen.Minutes;
            Data[9] = (byte)heldopen.Seconds;
            Data[12] = (byte)forceopen.Minutes;
            Data[13] = (byte)forceopen.Seconds;
            // The held alert sets bit 0 and the forced alert sets bit 2, so enabling both gives
            // 0x05.
            Data[15] = (byte)((helden ? 0x1 : 0x0) + (forceden ? 0x4 : 0x0));
        }

        /// <summary>
        /// The options byte adds the auto-relock value to flag bits: first delay 0x4, polarity
        /// 0x20, input monitor 0x80, and 0x10 when REX is off. Relock 1 with first delay and no REX
        /// gives 0x15.
        /// </summary>
        public UpdateDoorConfigurationsMessage(int id, int netid, int pnlid, DoorInfo door)
            : this(id, netid, pnlid, door.wDoorNumber - 1, (byte)((int)door.wAutoRelock + (door.bFirstDelay ? 0x4 : 0) + (door.bRex ? 0x0 : 0x10) + (door.bPolarity ? 0x20 : 0) + (door.Input425Monitor ? 0x80 : 0)), new System.TimeSpan(0, door.dtStrike.Minute, door.dtStrike.Second), new System.TimeSpan(0, door.dtStrikeExtended.Minute, door.dtStrikeExtended.Second), new System.TimeSpan(0, door.dtHeldAlert.Minute, door.dtHeldAlert.Second), new System.TimeSpan(0, door.dtForced.Minute, door.dtForced.Second), door.bHeldAlert, door.bForced)
        {
            Infos = new[] { door };
        }
    }
}
