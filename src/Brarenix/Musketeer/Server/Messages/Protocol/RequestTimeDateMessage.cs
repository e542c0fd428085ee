using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    /// <summary>
    /// A class for requesting the time and date of a panel
    /// </summary>
    internal sealed class RequestTimeDateMessage : BaseAcProtocolMessage
    {
        #region Constructors

        /// <summary>
        /// Create message for requesting the time and date of a panel
        /// </summary>
        /// <param name="id">The unique id to identify message</param>
        /// <param name="netid">The network unique id to identify the network connection</param>
        /// <param name="pnlid">The panel id</param>
        public RequestTimeDateMessage(int id, int netid, int pnlid)
            : base(id, netid, pnlid)
        {
            Command = AC215Commands.eRequestTimeAndDateCommand;
            ExpectedResponse = AC215Commands.eUpdateTimeAndDateCommand;
            // An empty payload; the panel answers with an update time and date command, not a
            // dedicated response.
            Data = new byte[0];
        }

        #endregion
    }
}
