/*
 * Tells a panel to start its bootloader program; the request is empty, carries BaseTicket, and
 * expects the same reply code, rspSpecialRequestsError, as SendSpecialRequestsMessage.
 */
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.Protocol825
{
    internal sealed class StartBootloaderProgramMessage : BaseAc825ProtocolMessage
    {
        public StartBootloaderProgramMessage(int id, int netid, int pnlid)
            : base(id, netid, pnlid)
        {
            this.Command = AC215Commands.cmdStartBootloaderProgram;
            this.ExpectedResponse = AC215Commands.rspSpecialRequestsError;
            this.BaseTicket = true;
            this.Data = new byte[0];
        }
    }
}
