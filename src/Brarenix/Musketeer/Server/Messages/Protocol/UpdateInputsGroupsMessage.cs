/*
 * Builds an input group membership command. Each group owns two bytes of bit flags, and the last
 * byte marks which group range is sent.
 */
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    internal sealed class UpdateInputsGroupsMessage : BaseAcProtocolMessage
    {
        public UpdateInputsGroupsMessage(int id, int netid, int pnlid, InOutPanelInfo[] grp, int range)
            : base(id, netid, pnlid)
        {
            Command = AC215Commands.AC215_MSGcmd_set_zone_group;
            ExpectedResponse = AC215Commands.AC215_MSGcmd_panel_conf_rep;

            Infos = grp.Cast<BaseEntityInfo>().ToArray();

            Data = new byte[130];

            foreach (InOutPanelInfo inf in grp)
            {
                // With range 0, group 1 gives k = 2: input 3 adds 0x04 to byte 1 and input 10 adds
                // 0x02 to byte 0. Inputs of 0 or less are skipped.
                int k = ((inf.IdInOutGroup - range) << 1);

                if (inf.IdInOut > 0 && inf.IdInOut <= 8)
                    Data[k - 1] += (byte)(0x1 << (inf.IdInOut - 1));
                else if (inf.IdInOut > 8)
                    Data[k - 2] += (byte)(0x1 << (inf.IdInOut - 9));
            }

            // A range of 64 is marked 2, and any other range is marked 1.
            Data[129] = (byte)(range == 64 ? 2 : 1);
        }
    }
}
