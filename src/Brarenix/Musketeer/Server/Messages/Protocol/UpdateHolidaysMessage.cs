/*
 * Builds a holiday table command with 64 two-byte slots. The slots are filled from the holiday
 * list in order, and the unused ones are padded with 0xFF pairs.
 */
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    internal sealed class UpdateHolidaysMessage : BaseAcProtocolMessage
    {
        public UpdateHolidaysMessage(int id, int netid, int pnlid, HolidayInfo[] holidays)
            : base(id, netid, pnlid)
        {
            Command = AC215Commands.AC215_MSGcmd_set_holidays;
            ExpectedResponse = AC215Commands.AC215_MSGcmd_panel_conf_rep;

            Infos = holidays.Cast<BaseEntityInfo>().ToArray();

            Data = new byte[128];

            for (int i = 0; i < 64; i++)
            {
                if (holidays != null && i < holidays.Length)
                {
                    // The day sits in the low five bits of the first byte and the month in the
                    // high nibble of the second.
                    Data[i << 1] = (byte)holidays[i].dtDate.Day;
                    Data[(i << 1) + 1] = (byte)(holidays[i].dtDate.Month << 4);

                    if (holidays[i].bEvery)
                        Data[i << 1] |= 0xE0; // euqal 7 in AC-215 
                    else
                    {
                        // The year offset from 2000 is split: bits 4–6 go to the top three bits of
                        // the day byte, and bits 0–3 go to the low nibble of the month byte. 14
                        // March 2025 (offset 25) gives 0x2E, 0x39.
                        Data[i << 1] |= (byte)((holidays[i].dtDate.Year - 2000 & 0x70) << 1);
                        Data[(i << 1) + 1] |= (byte)((holidays[i].dtDate.Year - 2000) & 0x0F);
                    }
                }
                else
                {
                    Data[i << 1] = 0xFF;
                    Data[(i << 1) + 1] = 0xFF;
                }
            }
        }
    }
}
