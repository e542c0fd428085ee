using System.ComponentModel;

namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
    /// <summary>
    /// Used to retrieve the fault status and alarm status information for all system zones.
    /// </summary>
    [LicenseProvider(typeof(LicenseTypes.DBLicenseProvider))]
    public sealed class ZoneInformationRequestMessage : BaseHlxMessage
    {
        /// <summary>
        /// A ZoneInformationRequestMessage C'tor.
        /// </summary>
        public ZoneInformationRequestMessage(int netid, byte[] authcode)
            : base(netid, authcode)
        {
            // The panel is expected to reply with the zone information response command.
            Command = eHlxCommands.CmdZiReq;
            ExpectedResponse = eHlxCommands.CmdZiRsp;
            // Payload shares the AuthCode array rather than copying it.
            Data = AuthCode; // sends the auth code
        }

        static ZoneInformationRequestMessage()
        {
            LicenseManager.Validate(typeof(ZoneInformationRequestMessage));
        }
    }
}
