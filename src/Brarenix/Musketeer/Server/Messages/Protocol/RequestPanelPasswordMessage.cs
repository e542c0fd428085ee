using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    /// <summary>
    /// A class for requesting the password of a panel
    /// </summary>
    internal sealed class RequestPanelPasswordMessage : BaseAcProtocolMessage
    {
        #region Constructors

        /// <summary>
        /// Create message for requesting the password of a panel
        /// </summary>
        /// <param name="id">The unique id to identify message</param>
        /// <param name="netid">The network unique id to identify the network connection</param>
        /// <param name="pnlid">The panel id</param>
        public RequestPanelPasswordMessage(int id, int netid, int pnlid)
            : base(id, netid, pnlid)
        {
            Command = AC215Commands.eRequestPasswordCommand;
            ExpectedResponse = AC215Commands.eRequestPasswordResponse;
            // An empty payload; the panel's answer is matched against eRequestPasswordResponse.
            Data = new byte[0];
        }

        #endregion
    }
}
