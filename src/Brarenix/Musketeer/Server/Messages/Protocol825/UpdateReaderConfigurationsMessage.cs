/*
 * Builds the reader-configuration command from a ReaderInfo. The public constructor derives the
 * flag bytes and zero-based timezones from the reader and passes them to the private constructor.
 * The private constructor lays these values out in a 38-byte payload, and bytes it does not write
 * stay 0. NeedRules reports whether the reader type was sent as a rule marker.
 */
using System;
using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.Protocol825
{
    internal sealed class UpdateReaderConfigurationsMessage : BaseAc825ProtocolMessage
    {
        /// <summary>
        /// UpdateReaderConfigurationsMessage constructor
        /// NOTE! DO NOT SEND MESSAGE USING THIS CONSTRUCTOR!
        /// </summary>
        private UpdateReaderConfigurationsMessage(int id, int netid, int pnlid,
                          int readernum, byte rdrt, int keyt, int rdrkeyop, int rdroptz, int rdrkeytz, int rdrkeyprop,
                          SiteCodeInfo[] sitecode, int antipopt, int antiptz, double antipdelay, bool isrule, bool bCheckSite,
                          bool brled, int cacus, byte dualsession, byte dualtimeout, bool dualenabled)
            : base(id, netid, pnlid)
        {
            Command = AC215Commands.UPD_READER;
            ExpectedResponse = AC215Commands._RPY;
            Data = new byte[38];
			// Reader numbers are zero-based on the wire, so the public constructor passes wReader
			// minus 1.
			Data[0] = (byte)readernum;
			// Reader type 103 is sent as 20.
			if ((rdrt == 103)) {
				rdrt = 20;
			}
			// A rule-type reader sends 255 in place of its type.
			Data[2] = (isrule ? (byte)255 : rdrt);
            NeedRules = isrule;
            Data[3] = (byte)keyt;
            Data[5] = (byte)rdrkeyop;
            Data[7] = (byte)(rdroptz);
            Data[9] = (byte)(rdrkeytz);
            Data[11] = (byte)rdrkeyprop;
            byte flags = 0;
            if (bCheckSite)
            {
                const int soffset = 14;
                // Up to four site codes go into bytes 14 to 21 as big-endian 16-bit values, and
                // each sets its bit in the byte 13 mask, so two codes give 0x03. Without
                // bCheckSite the mask is 0.
                for (int i = 0; (i < 4) && (i < sitecode.Length); i++)
                {
                    var x = BitConverter.GetBytes((ushort)sitecode[i].IdSiteCode);
                    if (BitConverter.IsLittleEndian)
                        Array.Reverse(x);
                    Array.ConstrainedCopy(x, 0, Data, (i << 1) + soffset, 2);
                    flags = (byte)(flags | (1 << i));
                }
            }
            Data[13] = flags;
            Data[28] = (byte) cacus;
            Data[29] = (byte)antipopt;
            Data[30] = (byte)antiptz;
            if (antiptz > 0)
            {
                // The delay in seconds is split into hundredths, seconds and minutes, so 125.5
                // gives 50, 5 and 2. These bytes stay 0 unless the antipassback timezone id is
                // above 1.
                Data[31] = (byte) ((antipdelay-Math.Floor(antipdelay))*100);
                Data [32] = (byte) (antipdelay%60);
                Data [33] = (byte) (antipdelay/60);
            }
            Data[34] = (byte)(brled ? 1 : 0);
            // The session and timeout bytes are sent only when dual authentication is enabled;
            // otherwise they stay 0.
            if (dualenabled)
            {
                Data[35] = dualsession;
                Data[36] = dualtimeout;
            }
        }
        /// <summary>
        /// UpdateReaderConfigurationsMessage constructor from a reader
        /// </summary>
        public UpdateReaderConfigurationsMessage(int id, int netid, int pnlid, ReaderInfo rdr) :
            this(id, netid, pnlid, rdr.wReader - 1, rdr.eReader, (int)rdr.eKeypad,
                (int)rdr.eOperation, (int)rdr.eOperationTZ,
                rdr.eOperationTZ == eOperationMode.ProprtyEnhanced ? rdr.IdTimezone - 1 + (0x20) : rdr.IdTimezone - 1,
                (rdr.bReaderOut ? 0x02 : 0x01) + (rdr.bOpenDoor ? 0x04 : 0x00) + (rdr.bCounter ? 0x8 : 0x00),
                rdr.SiteCodes.ToArray(),
                ((rdr.IdTimezoneAntipass > 1) ? 0x10 : 0) + (rdr.bAntipassSoft ? 0x20 : 0), rdr.IdTimezoneAntipass - 1, rdr.dTimeAntipDelay,
                rdr.IsRuleType, rdr.bCheckSite,rdr.bRLed, (int)rdr.eCardAndCardUser,
                rdr.DualAuthenticationSession, rdr.DualAuthenticationTimeout,rdr.DualAuthenticationIsEnabled)
        {
            // The chained arguments build the fields. The key timezone is zero-based, plus 0x20 in
            // ProprtyEnhanced mode. The property flags are 0x01 or 0x02 plus 0x04 and 0x08, and
            // the antipassback options are 0x10 plus 0x20. The reader itself is kept as the
            // message's entity.
            Infos = new[] { rdr };
        }
        /// <summary>
        /// True when the reader is a rule type, in which case its type byte was replaced by 255.
        /// </summary>
        public bool NeedRules { get; private set; }
    }
}
