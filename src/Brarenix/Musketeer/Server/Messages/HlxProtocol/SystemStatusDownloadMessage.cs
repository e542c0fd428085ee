using System;
using System.ComponentModel;

namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
    /// <summary>
    /// Get the DL2 states and faults status.
    /// </summary>
    [LicenseProvider(typeof(LicenseTypes.DBLicenseProvider))]
    public sealed class SystemStatusDownloadMessage : BaseHlxMessage
    {
        /// <summary>
        /// Sets the panel's clock.
        /// </summary>
        /// <param name="netid">The message NET ID</param>
        /// <param name="authcode">The message authorization code</param>
        /// <param name="time">The panel's new local time</param>
        public SystemStatusDownloadMessage(int netid, byte[] authcode, DateTime time)
            : base(netid, authcode)
        {
            Command = eHlxCommands.SystemStatus;
            ExpectedResponse = eHlxCommands.ResponseFromPanelToManagementSoftware;
            // The clock is written as the panel dates its event records: minute, hour, the 1-based
            // day of the year as little-endian 16 bits, then the year less 2000. Seconds are not
            // sent. For example, 17 September 2024 10:30 gives 30, 10, 0x05, 0x01, 24.
            Data = new byte[7];             // Authcode + clock
            Data[0] = AuthCode[0];
            Data[1] = AuthCode[1];
            Data[2] = (byte)time.Minute;
            Data[3] = (byte)time.Hour;
            Data[4] = (byte)(time.DayOfYear & 0xFF);
            Data[5] = (byte)(time.DayOfYear >> 8);
            Data[6] = (byte)(time.Year - 2000);
        }

        /// <summary>
        /// Runs once, before the first instance or static member is used; a licence failure here
        /// surfaces as a type initialization error on every later use.
        /// </summary>
        static SystemStatusDownloadMessage()
        {
            LicenseManager.Validate(typeof(SystemStatusDownloadMessage));
        }
    }
}
