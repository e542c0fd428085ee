using System.ComponentModel;

namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
    /// <summary>
    /// The message to reset the panel.
    /// </summary>
    [LicenseProvider(typeof(LicenseTypes.DBLicenseProvider))]
    public sealed class ResetPanelMessage : BaseHlxMessage
    {
        /// <summary>
        /// A C'tor.
        /// </summary>
        public ResetPanelMessage(int netid, byte[] authcode)
            : base(netid, authcode)
        {
            // No expected response is set, so no reply is matched to this command.
            Command = eHlxCommands.CmdyDpm;
            // Payload shares the AuthCode array rather than copying it.
            Data = AuthCode; // sends the auth code
        }

        static ResetPanelMessage()
        {
            LicenseManager.Validate(typeof(ResetPanelMessage));
        }
    }
}
