/*
 * Builds a reader configuration command from a reader record. The public constructor turns the
 * record into zero-based numbers and flag sums, then passes them to the private constructor. The
 * private constructor lays out a 36-byte payload for Apache and Cheyenne panels and 38 bytes for
 * other panels. NeedRules is set for rule-based readers, whose type byte is then 0xFF.
 */
using System;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    internal sealed class UpdateReaderConfigurationsMessage : BaseAcProtocolMessage
    {
        public bool NeedRules { get; private set; }

        UpdateReaderConfigurationsMessage(int id, int netid, int pnlid, int readernum, byte rdrt, int keyt, int rdrkeyop, int rdroptz, int rdrkeytz, int rdrkeyprop, SiteCodeInfo[] sitecode, int antipopt, int antiptz, double antipdelay, bool isrule, bool bCheckSite, int cacus, byte dualsession, byte dualtimeout, bool dualenabled, eACType paneltype)
            : base(id, netid, pnlid)
        {
            Command = AC215Commands.AC215_MSGctrl_reader_conf;
            ExpectedResponse = AC215Commands.AC215_MSGcmd_panel_conf_rep;

            if (paneltype == eACType.Apache || paneltype == eACType.Cheyenne)
                Data = new byte[36];
            else
                Data = new byte[38];

            Data[0] = (byte)readernum;

            Data[2] = (byte)(isrule ? 0xFF : rdrt);
            NeedRules = isrule;

            Data[3] = (byte)keyt;
            Data[5] = (byte)rdrkeyop;
            Data[7] = (byte)rdroptz;

            Data[9] = (byte)rdrkeytz;
            Data[11] = (byte)rdrkeyprop;

            byte tmp = 0;

            // With site checking on, up to four site codes go big-endian into bytes 14–21, and
            // byte 13 gets one bit per code written, so three codes give 0x07.
            if (bCheckSite)
            {
                for (int i = 0; i < 4 && i < sitecode.Length; i++)
                {
                    byte[] b = BitConverter.GetBytes((short)sitecode[i].IdSiteCode);

                    if (BitConverter.IsLittleEndian)
                        Array.Reverse(b);

                    Array.ConstrainedCopy(b, 0, Data, (i << 1) + 14, 2);

                    tmp |= (byte)(0x1 << i);
                }
            }

            Data[13] = tmp;
            Data[28] = (byte)cacus;

            Data[29] = (byte)antipopt;
            Data[31] = (byte)antiptz;

            // The delay is split into hundredths of its fraction, whole units modulo 60, and whole
            // units divided by 60, so 125.5 gives 50, 5 and 2.
            if (antiptz > 0)
            {
                Data[32] = (byte)((antipdelay - Math.Floor(antipdelay)) * 100);
                Data[33] = (byte)(antipdelay % 60);
                Data[34] = (byte)(antipdelay / 60);
            }

            // The 36-byte payload has no room for the dual-authentication bytes, so these panel
            // types stop here.
            if (paneltype == eACType.Apache || paneltype == eACType.Cheyenne)
                return;

            if (dualenabled)
            {
                Data[35] = dualsession;
                Data[36] = dualtimeout;
            }
        }

        /// <summary>
        /// The key time zone adds 32 when the operation follows a time zone. The flags are 2 for
        /// reader out or 1 otherwise, plus 4 for open door and 8 for counter. Anti-passback options
        /// are 1 when its time zone id exceeds 1, plus 2 for soft.
        /// </summary>
        public UpdateReaderConfigurationsMessage(int id, int netid, int pnlid, ReaderInfo rdr, eACType paneltype)
            : this(id, netid, pnlid, rdr.wReader - 1, (byte)rdr.eReader, (int)rdr.eKeypad, (int)rdr.eOperation, (int)rdr.eOperationTZ, rdr.eOperationTZ == eOperationMode.FollowTimeZone ? rdr.IdTimezone - 1 + 32 : rdr.IdTimezone - 1, (rdr.bReaderOut ? 2 : 1) + (rdr.bOpenDoor ? 4 : 0) + (rdr.bCounter ? 8 : 0), rdr.SiteCodes.ToArray(), (rdr.IdTimezoneAntipass > 1 ? 1 : 0) + (rdr.bAntipassSoft ? 2 : 0), rdr.IdTimezoneAntipass - 1, rdr.dTimeAntipDelay, rdr.IsRuleType, rdr.bCheckSite, (int)rdr.eCardAndCardUser, rdr.DualAuthenticationSession, rdr.DualAuthenticationTimeout, rdr.DualAuthenticationIsEnabled, paneltype)
        {
            Infos = new[] { rdr };
        }
    }
}
