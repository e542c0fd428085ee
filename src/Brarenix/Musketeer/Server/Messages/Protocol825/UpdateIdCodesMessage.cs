/*
 * Encodes up to eight ID codes of 14 bytes each: a 3-byte code address, a 3-byte user number and
 * an 8-byte unique code. Extra codes are dropped, and the single-code constructor wraps its
 * argument in a one-element array.
 */
using System;
using System.Linq;

using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.Protocol825
{
    internal sealed class UpdateIdCodesMessage : BaseAc825ProtocolMessage
    {
        public UpdateIdCodesMessage(int id, int netid, Code[] codes, int pnlid)
            : base(id, netid, pnlid)
        {
            this.Command = AC215Commands.cmdUpdateCodes;
            this.ExpectedResponse = AC215Commands.rspUpdateCodesError;

            if (codes.Length > 8)
            {
                codes = codes.Take<Code>(8).ToArray<Code>();
            }

            this.Infos = codes.Where(c => c.Info != null).Select(c => c.Info).Cast<BaseEntityInfo>().ToArray<BaseEntityInfo>();

            this.Data = new byte[codes.Length * 14 + 1];

            for (int i = 0, j = 0; i < 8 && i < codes.Length; i++, j += 14)
            {
                // Site codes of 0 or less, or above 100000, are reset to 0 on the caller's own
                // Info object.
                if (codes[i].Info.iSiteCode <= 0 || codes[i].Info.iSiteCode > 100000) codes[i].Info.iSiteCode = 0;

                byte[] codeTmp = SlotToArray(codes[i].CodeAddress);                
                // The copy length is the slot array's own length, so the offsets hold only while
                // it fits the 3-byte field.
                Array.ConstrainedCopy(codeTmp, 0, this.Data, j, codeTmp.Length);

                codeTmp = SlotToArray(codes[i].UserNumber);
                Array.ConstrainedCopy(codeTmp, 0, this.Data, j + 3, codeTmp.Length);
				
				if (codes[i].UniqueCode != null && codes[i].UserNumber > 0)
						Array.ConstrainedCopy(codes[i].UniqueCode, 0, this.Data, j + 6, 8);
				else
				{
					// With no unique code, or a user number of 0 or less, 11 bytes of FF overwrite
					// both the user number and the unique-code field.
					Array.ConstrainedCopy(BaseAcProtocolMessage.FF, 0, this.Data, j + 3, 8 + 3);
				}
            }
        }

        public UpdateIdCodesMessage(int id, int netid, Code code, int pnlid)
            : this(id, netid, new Code[] { code }, pnlid)
        {
        }
    }
}
