using Brarenix.Musketeer.Server.Messages.Protocol825;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.Protocol825
{
    /// <summary>
    /// Message to get the Log Severity configured in the AC-825 panel.
    /// </summary>
    internal sealed class GetLogSeverityMessage : BaseAc825ProtocolMessage
    {
        /// <summary>
        /// The logSeverity argument is ignored. The request goes out as a single zero byte and
        /// expects LOG_SEVERITY in reply.
        /// </summary>
        public GetLogSeverityMessage(int id, int netid, int pnlid, byte logSeverity) : base(id, netid, pnlid)
        {
            Command = AC215Commands.GET_LOG_SEVERITY;
            ExpectedResponse = AC215Commands.LOG_SEVERITY;
            Data = new byte[1];
        }
    }
}
