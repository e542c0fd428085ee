/*
 * Builds a driver parameter command whose 45-byte payload begins with the ASCII password in eight
 * bytes. Shorter passwords are padded with 0xFF, longer ones are cut, and the remaining bytes stay
 * zero.
 */
using System.Text;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    internal sealed class UpdateNetworkModemMessage : BaseAcProtocolMessage
    {
        public UpdateNetworkModemMessage(int id, int netid, int pnlid, string password)
            : base(id, netid, pnlid)
        {
            Command = AC215Commands.AC215_MSGcmd_set_drv_params;
            ExpectedResponse = AC215Commands.AC215_MSGcmd_panel_conf_rep;

            byte[] b = Encoding.ASCII.GetBytes(password);

            Data = new byte[45];

            for (int i = 0; i < 8; i++)
                if (i < b.Length)
                    Data[i] = b[i];
                else Data[i] = 0xFF;
        }
    }
}
