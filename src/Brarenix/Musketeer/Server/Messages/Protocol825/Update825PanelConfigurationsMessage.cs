/*
 * Builds the panel-parameter update. The constructor fills a 26-byte payload with the interlock
 * modes, the no-communication flag and per-reader settings. For the AC825 hardware id it also sets
 * a configuration-mode timeout. Byte 0 is left for GetMessage to fill with the panel type when the
 * message is sent.
 */
using System;
using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.Protocol825
{
    internal sealed class Update825PanelConfigurationsMessage : BaseAc825ProtocolMessage
    {
        public Update825PanelConfigurationsMessage(int id, int netid, int pnlid, int interlock, int interlockOsdp, bool nocom, DoorAntip[] readers,
            int usbstoragelowlevel, int utcDiff, bool daylight,
            TimeSpan nocomtimer, byte ConfigrationModeTimeout) : 
            base(id, netid, pnlid)
        {
            Command = AC215Commands.UPD_PANELPRM;
            ExpectedResponse = AC215Commands._RPY;
            Data = new byte[26];
            Data[1] = (byte)interlock;
            Data[2] = (byte)interlockOsdp;
            if (nocom)
                Data[3] = (byte)(1);
            if (readers != null)
            {
                // Each of up to 10 readers takes two bytes from offset 4, and only enabled readers
                // with a timezone above 1 are written: mode 3 if soft-enabled, else 1, then the
                // timezone minus 1. For example, index 2 with timezone 5 gives 1 and 4 in bytes 8
                // and 9, and other pairs stay 0.
                for (int i = 0; (i < 10) && (i < readers.Length); i++)
                {
                    if ((readers[i].Timezone > 1) && (readers[i].Enable))
                    {
                        Data[4 + (i << 1)] = (byte)(readers[i].SoftEnable ? 3 : 1);
                        Data[5 + (i << 1)] = (byte)(readers[i].Timezone - 1);
                    }

                }
            }
            if (pnlid == Ac825PanelInfo.IdHardware825)
            {
                Data[24] = ConfigrationModeTimeout;
            }
        }
    
        public override byte[] GetMessage(byte ver)
        {
            // The panel type goes in the low nibble and the AC825 type in the high nibble, so 2
            // and 3 give 0x32; the byte is computed at send time from the current values.
            Data[0] = (byte)((int)PanelType + (int)PanelTypeAC825 * 16);
            return base.GetMessage(ver);
        }
    }
}
