using Brarenix.Musketeer.Server.Messages.Protocol825;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.Protocol825
{
    /// <summary>
    /// Message to set the Log Severity of the AC-825 panel.
    /// </summary>
    internal sealed class SetLogSeverityMessage : BaseAc825ProtocolMessage
    {
        /// <summary>
        /// Byte 0 carries the requested severity and byte 1 stays zero. It waits for ACK.
        /// </summary>
        public SetLogSeverityMessage(int id, int netid, int pnlid, byte logSeverity) : base(id, netid, pnlid)
        {
            Command = AC215Commands.SET_LOG_SEVERITY;
            ExpectedResponse = AC215Commands.ACK;
            Data = new byte[2];
            Data[0] = logSeverity;
        }
    }
}
