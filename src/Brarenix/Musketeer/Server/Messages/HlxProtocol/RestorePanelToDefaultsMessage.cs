using System.ComponentModel;

namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
    /// <summary>
    /// Restore panel to defaults message
    /// </summary>
    [LicenseProvider(typeof(LicenseTypes.DBLicenseProvider))]
    public sealed class RestorePanelToDefaultsMessage : BaseHlxMessage
    {
        #region c'tor
        /// <summary>
        /// A C'tor.
        /// </summary>
        public RestorePanelToDefaultsMessage(int netid, byte[] authcode, eHlxDefault defmode)
            : base(netid, authcode)
        {
            Command = eHlxCommands.CmdyDefaults;
            // As with the other messages, no expected response is set for this command.
            Data = new byte[3];             // Authcode + default level
            // Reads the authcode parameter rather than the AuthCode property, and needs at least
            // two bytes.
            Data[0] = authcode[0];			// partition authorization code byte 0
            Data[1] = authcode[1];			// 		"			"		 	byte 1
            // The default level is sent as the low byte of the enum value.
            Data[2] = (byte)defmode;
        }

        static RestorePanelToDefaultsMessage()
        {
            LicenseManager.Validate(typeof(RestorePanelToDefaultsMessage));
        }
        #endregion
    }
}
