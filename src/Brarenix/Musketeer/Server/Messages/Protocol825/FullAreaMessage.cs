/*
 * Builds the FULL_AREA command for a subgroup: reader flags are packed into a bitmask and the full
 * state is sent as 0xFF or 0x00, with ACK expected.
 */
using Brarenix.Musketeer.Server.Messages.Protocol825;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;

namespace Brarenix.Musketeer.Server.Messages.Protocol825
{
    /// <summary>
    /// Full Area Message
    /// </summary>
    internal sealed class FullAreaMessage : BaseAc825ProtocolMessage
	{
        public FullAreaMessage(int id, int netid, int pnlid, byte subgroup, bool[] readers, bool full) : base(id, netid, pnlid)
		{
			Command = AC215Commands.FULL_AREA;
			ExpectedResponse = AC215Commands.ACK;
			Data = new byte[4];
			Data[0] = subgroup;
			// Bits 0-7 of Data[1] flag readers 0-7, and bits 0-1 of Data[2] flag readers 8-9; any
			// further readers are ignored. For example, {true, false, true} gives Data[1]=5.
			for(var i = 0; i < readers.Length && i < 8; i++)
			{
				if(readers[i])
					Data[1] |= (byte)(1 << i);
			}

            if (readers.Length > 8)
            {
                for (var i = 0; i < readers.Length - 8 && i < 2; i++)
                {
                    if (readers[i+8])
                        Data[2] |= (byte)(1 << i);
                }
            }
			
			Data[3] = (byte)(full ? 0xFF : 0x00);
		}
    }
}
