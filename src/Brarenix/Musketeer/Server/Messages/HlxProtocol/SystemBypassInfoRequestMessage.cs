using System.ComponentModel;

namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
    /// <summary>
    /// System Bypass Info Request message
    /// </summary>
    [LicenseProvider(typeof(LicenseTypes.DBLicenseProvider))]
    public sealed class SystemBypassInfoRequestMessage : BaseHlxMessage
    {
        /// <summary>
        /// SystemBypassInfoRequestMessage constructor
        /// </summary>
        /// <param name="netid">The message NET ID</param>
        /// <param name="authcode">The message authorization code</param>
        public SystemBypassInfoRequestMessage(int netid, byte[] authcode)
            : base(netid, authcode)
        {
            // The panel is expected to answer with the bypass info response command.
            Command = eHlxCommands.SystemBypassInfoRequestMessage;
            ExpectedResponse = eHlxCommands.SystemBypassInfoResponseMessage;
            // The payload is the same array as AuthCode, not a copy, so changing one changes the
            // other.
            Data = AuthCode; // sends the auth. code
        }

        static SystemBypassInfoRequestMessage()
        {
            LicenseManager.Validate(typeof(SystemBypassInfoRequestMessage));
        }
    }
}
