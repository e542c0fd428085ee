/*
 * Builds a three-byte full-area command for one panel: the subgroup, a bitmask of up to eight
 * readers, and a full or not-full flag.
 */
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    /// <summary>
    /// Class for turning full state on and off
    /// </summary>
    internal sealed class FullAreaMessage : BaseAcProtocolMessage
    {
        public FullAreaMessage(int id, int netid, int pnlid, byte subgroup, bool[] readers, bool full)
            : base(id, netid, pnlid)
        {
            Command = AC215Commands.eFullAreaCommand;
            ExpectedResponse = AC215Commands.eFullAreaAckCommand;
            Data = new byte[3];
            Data[0] = subgroup;
            // Reader i sets bit i, so readers {true, false, true} give a mask of 0x05; entries
            // past the eighth are ignored.
            for (int i = 0; i < readers.Length && i < 8; i++)
                if (readers[i]) Data[1] |= (byte)(1 << i);
            Data[2] = (byte)(full ? 0xff : 0);
        }
    }
}
