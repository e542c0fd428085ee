/*
 * Encodes up to five input groups as 38-byte blocks in a 191-byte payload. Each block starts with
 * the low 16 bits of the group id in big-endian order, followed by a bitmask of the member inputs.
 * The owning panel's hardware id decides where in the block that mask sits. pnls must hold every
 * IdPanel found in outs, or the lookup throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.Protocol825
{
    internal sealed class UpdateInputsGroupsMessage : BaseAc825ProtocolMessage
    {
        public UpdateInputsGroupsMessage(int id, int netid, int pnlid, InOutPanelInfo[] outs, Dictionary<int, BasePanelInfo> pnls,int IdRecord) :
            base(id, netid, pnlid)
        {
            Command = AC215Commands.UPD_OUTPUTprt;
            ExpectedResponse = AC215Commands._RPY;
            Infos = outs;
            Data = new byte[38 * 5 + 1];
            // With no inputs, only the low 16 bits of the record id go into bytes 0 and 1, and
            // every mask byte stays 0.
            if ((outs == null) || (outs.Length == 0))
            {
                var gid = BitConverter.GetBytes(IdRecord);
                if (BitConverter.IsLittleEndian)
                    Array.Reverse(gid);
                Array.ConstrainedCopy(gid, 2, Data, 0, 2);
                return;
            }
            int lwInterLock = outs.Select(i => i.IdInOutGroup).Distinct().Min();
            int position = 0;
            int[] idGroups;
            // Groups take blocks in the order they first appear, and any group beyond the fifth is
            // not sent.
            idGroups = outs.Select(io => io.IdInOutGroup).Distinct().ToArray();
            for (int i = 0; (i < 5) && (i < idGroups.Length); i++)
            {
                var outsGroup = outs.Where(io => io.IdInOutGroup == idGroups[i]);
                foreach (var o in outsGroup)
                {
                    var gid = BitConverter.GetBytes(o.IdInOutGroup);
                    if (BitConverter.IsLittleEndian)
                        Array.Reverse(gid);
                    Array.ConstrainedCopy(gid, 2, Data, position, 2);
                    // Hardware id 1 gets four mask bytes at block offset 2, and any other id h
                    // gets two bytes at 2h+2. For example, h 3 and input 5 add 0x10 and 0x00 at
                    // offsets 8 and 9.
                    var xyz = (pnls[o.IdPanel].IdHardware == 1 ? 2 : ((pnls[o.IdPanel].IdHardware * 2) + 2));
                    var outval = 1 << (o.IdInOut - 1);
                    gid = BitConverter.GetBytes(outval);
                    if (!BitConverter.IsLittleEndian)
                        Array.Reverse(gid);
                    var cou = (pnls[o.IdPanel].IdHardware == 1 ? 4 : 2);
                    for (var y = 0; y < cou; y++)
                        Data[xyz + position + y] += gid[y];
                }
                position += 38;
            }
        }
    }
}
