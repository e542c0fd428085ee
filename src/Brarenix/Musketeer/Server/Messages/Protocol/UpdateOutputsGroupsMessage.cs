/*
 * Builds an output group membership command. Each group has two bytes, of which only the second
 * gets bits, and the last byte marks the range.
 */
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    internal sealed class UpdateOutputsGroupsMessage : BaseAcProtocolMessage
    {
        public UpdateOutputsGroupsMessage(int id, int netid, int pnlid, InOutPanelInfo[] grp, int range)
            : base(id, netid, pnlid)
        {
            Command = AC215Commands.AC215_MSGcmd_set_out_group;
            ExpectedResponse = AC215Commands.AC215_MSGcmd_panel_conf_rep;

            Infos = grp.Cast<BaseEntityInfo>().ToArray();

            Data = new byte[130];

            foreach (InOutPanelInfo inf in grp)
            {
                // With range 0, group 3 gives k = 6, so output 5 adds 0x10 to byte 5. Outputs
                // above 8 are ignored.
                int k = ((inf.IdInOutGroup - range) << 1);

                if (inf.IdInOut > 0 && inf.IdInOut <= 8)
                    Data[k - 1] += (byte)(0x1 << (inf.IdInOut - 1));
            }

            Data[129] = (byte)(range == 64 ? 2 : 1);
        }
    }
}
