/*
 * Builds a global anti-passback command with two bytes for each of at most eight readers: a soft
 * flag (0x2), then the zero-based time zone.
 */
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    internal sealed class UpdateGlobalAntipassbackMessage : BaseAcProtocolMessage
    {
        public UpdateGlobalAntipassbackMessage(int id, int netid, int pnlid, GlobalAntipReaderInfo[] infos)
            : base(id, netid, pnlid)
        {
            Command = AC215Commands.AC215_MSGcmd_set_global_antipass;
            ExpectedResponse = AC215Commands.AC215_MSGcmd_panel_conf_rep;

            Infos = infos.Cast<BaseEntityInfo>().ToArray();

            Data = new byte[16];

            for (int i = 0; i < 8 && i < infos.Length; i++)
            {
                Data[i << 1] = (byte)(infos[i].bSoft ? 0x2 : 0x0);
                // A time zone id of 0 or less leaves the byte at 0, the same value as id 1.
                if (infos[i].IdTimeZone > 0)
                    Data[(i << 1) + 1] = (byte)(infos[i].IdTimeZone - 1);
            }
        }
    }
}
