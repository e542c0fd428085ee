/*
 * Builds the panel-wide configuration command. The constructor fills a 28-byte payload with
 * interlock, no-communication settings, per-reader anti-passback, storage level, UTC offset,
 * daylight flag, cameras and timer. GetMessage writes the panel type into byte 0 just before base
 * serialization.
 */
using System;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    internal sealed class UpdatePanelConfigurationsMessage : BaseAcProtocolMessage
    {
        public UpdatePanelConfigurationsMessage(int id, int netid, int pnlid, int interlock, bool nocom, DoorAntip[] readers, int usbstoragelowlevel, int utcDiff, bool daylight, int camera1, int camera2, TimeSpan nocomtimer)
            : base(id, netid, pnlid)
        {
            Command = AC215Commands.AC215_MSGcmd_set_panel_conf;
            ExpectedResponse = AC215Commands.AC215_MSGcmd_panel_conf_rep;

            Data = new byte[28];
            Data[2] = (byte)interlock;

            if (nocom)
                Data[3] = 0x1;

            if (readers != null)
                for (int i = 0; i < 8 && i < readers.Length; i++)
                    if (readers[i].Timezone > 1 && readers[i].Enable)
                    {
                        Data[4 + (i << 1)] = (byte)(readers[i].SoftEnable ? 0x3 : 0x1);
                        Data[4 + (i << 1) + 1] = (byte)(readers[i].Timezone - 1);
                    }

            Data[20] = (byte)usbstoragelowlevel;

            // Sign and magnitude: bit 7 marks a negative offset, so −3 gives 0x83 and +2 gives
            // 0x02.
            Data[22] = (byte)((utcDiff < 0 ? 0x80 : 0) | Math.Abs(utcDiff));
            if (daylight) Data[23] = 0x1;

            Data[24] = (byte)camera1;
            Data[25] = (byte)camera2;

            Data[26] = (byte)nocomtimer.Minutes;
            Data[27] = (byte)nocomtimer.Seconds;
        }

        public override byte[] GetMessage(byte ver)
        {
            Data[0] = (byte)PanelType;

            return base.GetMessage(ver);
        }
    }

    /// <summary>
    /// Holds one reader's anti-passback settings; the time zone is cut to a byte.
    /// </summary>
    struct DoorAntip
    {
        public readonly bool Enable;
        public readonly bool SoftEnable;

        public readonly byte Timezone;
        public DoorAntip(bool enbl, bool senbl, int tz)
        {
            Enable = enbl;
            SoftEnable = senbl;

            Timezone = (byte)tz;
        }
    }
}
