/*
 * Encodes one frame of a timezone. Byte 0 is the frame and byte 1 the zero-based timezone id. Two
 * 64-byte day areas follow, each with up to 16 four-byte intervals of start hour, start minute,
 * end hour and end minute. Unused slots stay 0xFF.
 */
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.Protocol825
{
    internal sealed class UpdateTimezonesMessage : BaseAc825ProtocolMessage
    {
        public UpdateTimezonesMessage(int id, int netid, TimezoneInfo tz, int frame, int pnlid)
            : base(id, netid, pnlid)
        {
            Command = AC215Commands.UPD_TIMEZONE;
            ExpectedResponse = AC215Commands._RPY;
            Infos = new[] { tz };
            Data = new byte[2 + 64 * 2 + 1];

            Data[0] = (byte)frame;
            Data[1] = (byte)(tz.ID - 1);
            // Frame f covers days 2f-2 and 2f-1, so frame 2 holds days 2 and 3.
            int day = (frame - 1) << 1;
            for (int i = 2; i < Data.Length; i++)
                Data[i] = 0xFF;
            for (int i = 0, dayCntr = 0; i < tz.arrDays.Count; i++, dayCntr++)
            {
                int d = (int)(tz.arrDays[i].eDay) - day;
                if (d >= 0 && d < 2)
                {
                    // The slot counter restarts when the day changes, so intervals must be grouped
                    // by day to be numbered from slot 0.
                    if (i > 0 && !((int)tz.arrDays[i - 1].eDay - day == d))
                        dayCntr = 0;
                    if (dayCntr <= 15)
                    {
                        // For example, the second interval of the frame's second day lands at 64 +
                        // 4 + 2 = 70; intervals past the sixteenth of a day are dropped.
                        int pos = d << 6 | dayCntr << 2 | 2;
                        Data[pos] = (byte)tz.arrDays[i].tStart.Hour;
                        Data[pos + 1] = (byte)tz.arrDays[i].tStart.Minute;
                        Data[pos + 2] = (byte)tz.arrDays[i].tEnd.Hour;
                        Data[pos + 3] = (byte)tz.arrDays[i].tEnd.Minute;
                    }
                }
            }
        }     
    }
}
