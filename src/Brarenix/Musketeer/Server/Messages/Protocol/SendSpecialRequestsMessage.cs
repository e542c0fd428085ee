/*
 * Builds a special-request command whose one-byte payload is 1 to erase all data and 0 otherwise,
 * answered by the panel configuration reply.
 */
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    internal sealed class SendSpecialRequestsMessage : BaseAcProtocolMessage
    {
        public SendSpecialRequestsMessage(int id, int netid, int pnlid, bool erasealldata)
            : base(id, netid, pnlid)
        {
            Command = AC215Commands.AC215_MSGcmd_spacial_request;
            ExpectedResponse = AC215Commands.AC215_MSGcmd_panel_conf_rep;

            Data = new byte[1];
            Data[0] = (byte)(erasealldata ? 1 : 0);
        }
    }
}
