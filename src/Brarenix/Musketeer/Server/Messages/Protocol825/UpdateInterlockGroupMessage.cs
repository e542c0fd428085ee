/*
 * Encodes up to four interlock groups into a 177-byte payload of 44-byte blocks. Byte 0 of a block
 * is the network group id, four-byte door entries follow from offset 2, and offsets 42 and 43 hold
 * the lock time in seconds, big-endian. The door, panel and output dictionaries must contain every
 * id referenced, or the lookups throw.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.Protocol825
{
    internal sealed class UpdateInterlockGroupMessage : BaseAc825ProtocolMessage
    {
        public UpdateInterlockGroupMessage(int id, int netid, int pnlid, 
            InterlockGroupInfo[] grps, 
            Dictionary<int, DoorInfo> doors, Dictionary<int, BasePanelInfo> panels, Dictionary<int, InOutInfo> outs) :
            base(id, netid, pnlid)
        {
            Command = AC215Commands.UPD_INTERLOCK;
            ExpectedResponse = AC215Commands._RPY;
            Data = new byte[44 << 2 | 1];
            byte[] m;
            const int Interlock = 44;
            const int imax = 4;
            const int gmax = 8;

            // Every byte not written below, including absent outputs, unused door entries and
            // missing groups, is sent as 0xFF.
            for (int i = 0; i < Data.Length; i++)
                Data[i] = 0xFF;

            // imax caps the group count at four even though gmax allows eight.
            for (int g = 0; (g < gmax) && (g < grps.Length) && (g < imax); g++)
            {
                Data[g * Interlock] = (byte)(grps[g].NetworkGroupID);
                if ((grps[g].InterlockGroupDoors != null) && (grps[g].InterlockGroupDoors.Length > 0))
                {
                    int ii = 0;
                    // Each door entry is the panel hardware id and the door number minus 1. When
                    // an output is set, these are followed by the output's panel hardware id and
                    // the output number minus 1.
                    foreach (var d in grps[g].InterlockGroupDoors)
                    {
                        Data[g * Interlock + ii + 2] = (byte)panels[doors[d.DoorID].IdPanel].IdHardware;
                        Data[g * Interlock + ii + 3] = (byte)(doors[d.DoorID].wDoorNumber - 1);
                        if (d.IdOutput > 0)
                        {
                            Data[g * Interlock + ii + 4] = (byte)panels[outs[d.IdOutput].IdPanel].IdHardware; ;
                            Data[g * Interlock + ii + 5] = (byte)(outs[d.IdOutput].IdInOut - 1);
                        }
                        ii += 4;
                    }
                    // Only minutes and seconds count, so 1:30 gives 90, sent as 0x00 0x5A; groups
                    // without doors keep 0xFF there.
                    m = BitConverter.GetBytes((ushort)(grps[g].dtLockTime.Minute * 60 + grps[g].dtLockTime.Second));
                    if (BitConverter.IsLittleEndian)
                        Array.Reverse(m);
                    Array.ConstrainedCopy(m, 0, Data, g * Interlock + 42, 2);
                }
            }
        }
    }
}
