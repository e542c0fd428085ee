/*
 * Requests the status of up to eight users, each written as a 3-byte slot from SlotToArray and
 * packed from offset 0. Users past the eighth are dropped, a null array leaves all 25 bytes zero,
 * and SaveToDB is stored on the message but not encoded.
 */
using System;

using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.Protocol825
{
    internal sealed class RequestUsersStatusMessage : BaseAc825ProtocolMessage
    {
        public bool SaveToDB { get; private set; }

        public RequestUsersStatusMessage(int id, int netid, int[] usrs, bool savetodb, int pnlid)
            : base(id, netid, pnlid)
        {
            this.Command = AC215Commands.cmdRequestUsers;
            this.ExpectedResponse = AC215Commands.rspUsersStatus;
            this.Data = new byte[8 * 3 + 1];

            this.SaveToDB = savetodb;

            int j = 0;
            if (usrs != null)
            {
                for (int i = 0; i < 8 && i < usrs.Length; i++)
                {
                    byte[] codeTmp = SlotToArray(usrs[i]);
                    // Only the first three bytes of the slot array are copied; a shorter array
                    // throws.
                    Array.ConstrainedCopy(codeTmp, 0, this.Data, j, 3);
                    j += 3;
                }
            }
        }
    }
}
