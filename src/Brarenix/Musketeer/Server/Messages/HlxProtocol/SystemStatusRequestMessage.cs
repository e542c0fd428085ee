using System.ComponentModel;

namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
    /// <summary>
    /// System Status Request message.
    /// </summary>
    [LicenseProvider(typeof(LicenseTypes.DBLicenseProvider))]
    public sealed class SystemStatusRequestMessage : BaseHlxMessage
    {
        /// <summary>
        /// A C'tor.
        /// </summary>
        /// <param name="netid"></param>
        /// <param name="authcode"></param>
        public SystemStatusRequestMessage(int netid, byte[] authcode)
            : base(netid, authcode)
        {
            // The reply to this request is matched against the status response command.
            Command = eHlxCommands.CmdySsReq;
            ExpectedResponse = eHlxCommands.CmdySsRsp;
            // Payload shares the AuthCode array; only the base class decides how much of it is
            // sent.
            Data = AuthCode; // sends the auth code
        }

        /// <summary>
        /// Extra C'tor.
        /// </summary>
        public SystemStatusRequestMessage(int netid, byte[] authcode, bool pooling)
            : this(netid, authcode)
        {
            // Pooling is set after the chained constructor has filled in the command and data.
            Pooling = pooling;
        }

        /// <summary>
        /// Partition extention to status request.
        /// </summary>
        /// <param name="netid"></param>
        /// <param name="authcode"></param>
        /// <param name="partition"></param>
        public SystemStatusRequestMessage(int netid, byte[] authcode, int partition)
            : base(netid, authcode)
        {
            Command = eHlxCommands.CmdySsReq;
            ExpectedResponse = eHlxCommands.CmdySsRsp;
            // Payload layout: two auth code bytes then the partition, e.g. code {0x12,0x34},
            // partition 2 gives {0x12,0x34,0x02}.
            Data = new byte[3];
            // AuthCode must hold at least two bytes or this throws; any bytes past the second are
            // dropped.
            Data[0] = AuthCode[0];
            Data[1] = AuthCode[1];
            // The cast keeps only the low byte, so partition 256 is sent as 0.
            Data[2] = (byte)partition;
        }

        static SystemStatusRequestMessage()
        {
            LicenseManager.Validate(typeof(SystemStatusRequestMessage));
        }
    }
}
