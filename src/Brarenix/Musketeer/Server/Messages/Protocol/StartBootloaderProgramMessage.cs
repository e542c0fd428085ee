/*
 * Builds a start-program command for one panel with an empty payload. IsCRC is cleared before
 * sending, and the panel configuration reply is the expected answer.
 */
namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    internal sealed class StartBootloaderProgramMessage : BaseAcProtocolMessage
    {
        public StartBootloaderProgramMessage(int id, int netid, int pnlid)
            : base(id, netid, pnlid)
        {
            Command = Shared.ACEntities.AC215Commands.AC215_MSGcmd_set_startprg;
            ExpectedResponse = Shared.ACEntities.AC215Commands.AC215_MSGcmd_panel_conf_rep;

            IsCRC = false;

            Data = new byte[0];
        }
    }
}
