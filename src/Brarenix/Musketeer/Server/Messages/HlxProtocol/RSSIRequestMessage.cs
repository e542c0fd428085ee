using System.ComponentModel;

namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
    /// <summary>
    /// A RSSI Request message.
    /// </summary>
    [LicenseProvider(typeof(LicenseTypes.DBLicenseProvider))]
    public sealed class RSSIRequestMessage : BaseHlxMessage
    {
        /// <summary>
        /// RSSIRequestMessage C'tor.
        /// </summary>
        /// <param name="netid"></param>
        /// <param name="authcode"></param>
        public RSSIRequestMessage(int netid, byte[] authcode)
            : base(netid, authcode)
        {
            // The reply to this request is matched against the signal strength response command.
            Command = eHlxCommands.CmdyRssiReq;
            ExpectedResponse = eHlxCommands.CmdyRssiRsp;
            // Payload shares the AuthCode array rather than copying it.
            Data = AuthCode; // sends the auth code
        }

        static RSSIRequestMessage()
        {
            LicenseManager.Validate(typeof(RSSIRequestMessage));
        }
    }
}
