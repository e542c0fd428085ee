/*
 * Encodes the panel's event filter as a 123-byte bitmap that starts with every bit set. Each
 * PanelFilterInfo flips one bit, so a listed filter clears its bit.
 */
using System.Linq;

using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.Protocol825
{
    internal sealed class UpdateEventFilterMessage : BaseAc825ProtocolMessage
    {
		private static readonly byte[] BIT_FILTERS = { 0x01, 0x02, 0x04, 0x08, 0x10, 0x20, 0x40, 0x80 };
		
		public UpdateEventFilterMessage(int id, int netid, int pnlid, PanelFilterInfo[] infos)
            : base(id, netid, pnlid)
        {
            this.Command = AC215Commands.cmdUpdateEventFilter;
            this.ExpectedResponse = AC215Commands.rspFilterEventResult;
			this.Data = new byte[123];

            this.Infos = infos.Cast<BaseEntityInfo>().ToArray<BaseEntityInfo>();
            //Transforming the panel filters' in the infos array to the byte array.
            for (int i = 0; i<this.Data.Length; i++)
            {
                this.Data[i] = 0xFF;
            }

            foreach (PanelFilterInfo pfi in infos)
            {
				// ByteFilter is 1-based and BitFilter is reduced mod 8 when below 32, so
				// ByteFilter 3 with BitFilter 10 XORs Data[2] with 0x04, giving 0xFB. A BitFilter
				// of 32 or more is ignored, and a duplicate filter flips the bit back.
				if (pfi.BitFilter < 8)
					this.Data[pfi.ByteFilter - 1] ^= BIT_FILTERS[pfi.BitFilter];
				else if (pfi.BitFilter < 16 && pfi.BitFilter >= 8)
					this.Data[pfi.ByteFilter - 1] ^= BIT_FILTERS[pfi.BitFilter - 8];
				else if (pfi.BitFilter < 24 && pfi.BitFilter >= 16)
					this.Data[pfi.ByteFilter - 1] ^= BIT_FILTERS[pfi.BitFilter - 16];
				else if (pfi.BitFilter < 32 && pfi.BitFilter >= 24)
					this.Data[pfi.ByteFilter - 1] ^= BIT_FILTERS[pfi.BitFilter - 24];
            }
        }
    }
}
