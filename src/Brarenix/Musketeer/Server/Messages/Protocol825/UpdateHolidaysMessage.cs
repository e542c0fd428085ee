/*
 * Encodes 64 holiday slots of two bytes each; unused slots are 0xFF 0xFF and the final byte of the
 * 129 stays zero.
 */
using System.Linq;

using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.Protocol825
{
    internal sealed class UpdateHolidaysMessage : BaseAc825ProtocolMessage
    {
        public UpdateHolidaysMessage(int id, int netid, HolidayInfo[] holidays, int pnlid)
            : base(id, netid, pnlid)
        {
            this.Command = AC215Commands.cmdUpdateHolidayDates;
            this.ExpectedResponse = AC215Commands.rspUpdateHolidayDatesError;

            this.Infos = holidays.Cast<BaseEntityInfo>().ToArray<BaseEntityInfo>();

            this.Data = new byte[1 + 64 * 2];

            for (int i = 0; i < 64; i++)
            {
                if (holidays != null && i < holidays.Length)
                {
                    this.Data[i * 2 + 0] = (byte)(holidays[i].dtDate.Day);
                    this.Data[i * 2 + 1] = (byte)(holidays[i].dtDate.Month << 4);

                    // A yearly holiday sets 0xE0 in the day byte. A dated one splits the year
                    // offset from 2000: bits 4-6 go into the top of the day byte and bits 0-3
                    // under the month nibble. 25 Dec 2023 gives 23 = 0x17, so the bytes are 0x39
                    // and 0xC7.
                    if (holidays[i].bEvery)
                    {
                        Data[i * 2] |= 0xE0;
                    }
                    else
                    {
                        Data[i * 2] |= (byte)((((holidays[i].dtDate.Year - 2000) & 0x70) << 1));
                        Data[i * 2 + 1] |= (byte)((holidays[i].dtDate.Year - 2000) & 0xF);
                    }
                }
                else
                {
                    Data[i * 2 + 0] = 0xFF;
                    Data[i * 2 + 1] = 0xFF;
                }
            }
        }
    }
}
