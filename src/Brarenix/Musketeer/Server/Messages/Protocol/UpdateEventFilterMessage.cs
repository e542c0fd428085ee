/*
 * Builds an event filter command. The 148-byte payload starts with every bit set, and each filter
 * record clears one bit.
 */
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    internal sealed class UpdateEventFilterMessage : BaseAcProtocolMessage
    {
        static readonly byte[] BIT_FILTERS = { 0x1, 0x2, 0x4, 0x8, 0x10, 0x20, 0x40, 0x80 };

        public UpdateEventFilterMessage(int id, int netid, int pnlid, PanelFilterInfo[] infos)
            : base(id, netid, pnlid)
        {
            Command = AC215Commands.AC215_MSGcmd_set_ev_filter;
            ExpectedResponse = AC215Commands.AC215_MSGcmd_panel_conf_rep;

            Data = new byte[148];
            Infos = infos.Cast<BaseEntityInfo>().ToArray();

            for (int i = 0; i < Data.Length; i++)
                Data[i] = 0xFF;

            // XOR toggles, so a filter listed twice sets its bit again. Bits 0–7 go to byte
            // ByteFilter-1. Bits 8–11 go to byte ByteFilter as bits 0–3, so BitFilter 9 clears
            // 0x02. Values of 12 and up are ignored.
            foreach (PanelFilterInfo f in infos)
                if (f.BitFilter < 8)
                    Data[f.ByteFilter - 1] ^= BIT_FILTERS[f.BitFilter & 0x7];
                else if (f.BitFilter < 12)
                    Data[(int)f.ByteFilter] ^= BIT_FILTERS[f.BitFilter & 0x7];
        }
    }
}
