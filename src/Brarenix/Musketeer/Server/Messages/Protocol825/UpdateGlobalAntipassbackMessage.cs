/*
 * Encodes global anti-passback settings for up to ten readers, two bytes each; entries past the
 * tenth stay in Infos but are not encoded.
 */
using System.Linq;

using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.Protocol825
{
    internal sealed class UpdateGlobalAntipassbackMessage : BaseAc825ProtocolMessage
    {
        public UpdateGlobalAntipassbackMessage(int id, int netid, int pnlid, GlobalAntipReaderInfo[] infos)
            : base(id, netid, pnlid)
        {
            this.Command = AC215Commands.cmdUpdateGlobalAntipassback;
            this.ExpectedResponse = AC215Commands.rspGAPConfigurationsResult;
            this.Infos = infos.Cast<BaseEntityInfo>().ToArray<BaseEntityInfo>();

            this.Data = new byte[2 * 10];

            // Create the message:
            for (int i = 0; i < 10 && i < infos.Length; i++)
            {
                // The first byte is 0x02 for soft mode, else 0. The second is the time zone id
                // minus one, so ids 0 and 1 both encode as 0.
                Data[(i << 1) + 0] = (byte)(infos[i].bSoft ? 0x2 : 0x00);
                if (infos[i].IdTimeZone > 0)
                    Data[(i << 1) + 1] = (byte)(infos[i].IdTimeZone - 1);
            }
        }
    }
}
