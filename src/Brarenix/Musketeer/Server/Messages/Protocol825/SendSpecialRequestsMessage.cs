/*
 * Sends a panel its special requests, erase all data and reset, together with the panel type.
 */
using System;

using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.Protocol825
{
    internal sealed class SendSpecialRequestsMessage : BaseAc825ProtocolMessage
    {
        public bool PanelReset { get; private set; }

        public bool Erase_all_data { get; private set; }


        public SendSpecialRequestsMessage(int id, int netid, int pnlid, bool erasealldata, PanelType pnltype, bool bPanelReset = false)
            : base(id, netid, pnlid)
        {
            this.Command = AC215Commands.cmdSpecialRequests;
            this.ExpectedResponse = AC215Commands.rspSpecialRequestsError;
            this.Data = new byte[2];
            // The flags are additive bits: erase is 1 and reset is 2, so both together give 3.
            this.Data[0] = (byte)((erasealldata ? 1 : 0) + (bPanelReset ? 2 : 0));
            this.Data[1] = (byte)pnltype;

            PanelReset = bPanelReset;
            // Only a reset request gets a 15-second expiration; otherwise the message keeps the
            // base class's expiration settings.
            if (PanelReset)
            {
                this.CanBeExpirated = true;
                this.ExpirationTime = new TimeSpan(0, 0, 15);
            }
            Erase_all_data = erasealldata;
        }
    }
}
