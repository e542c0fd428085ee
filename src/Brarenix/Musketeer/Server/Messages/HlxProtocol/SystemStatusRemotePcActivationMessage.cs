using System.ComponentModel;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
    /// <summary>
    /// A message sent when system status message was activated from
    /// remote PC and not from the panel.
    /// </summary>
    [LicenseProvider(typeof(LicenseTypes.DBLicenseProvider))]
    public sealed class SystemStatusRemotePcActivationMessage : BaseHlxMessage
    {
        /// <summary>
        /// An activation that names no zone, sent as zone 0.
        /// </summary>
        public SystemStatusRemotePcActivationMessage(int netid, byte[] authcode, eRemoteActivationType type)
            : this(netid, authcode, type, 0)
        {
        }

        /// <summary>
        /// An activation addressed by zone only, as HLX40 panels take it.
        /// </summary>
        /// <param name="netid">The message NET ID</param>
        /// <param name="authcode">The message authorization code</param>
        /// <param name="type">What the panel is asked to do</param>
        /// <param name="zonenum">The zone or output it acts on</param>
        public SystemStatusRemotePcActivationMessage(int netid, byte[] authcode, eRemoteActivationType type, int zonenum)
            : base(netid, authcode)
        {
            Command = eHlxCommands.RemoteActivation;
            ExpectedResponse = eHlxCommands.ResponseFromPanelToManagementSoftware;
            Data = new byte[4];             // Authcode + activation + zone
            Data[0] = AuthCode[0];
            Data[1] = AuthCode[1];
            Data[2] = (byte)type;
            // Only the low byte of the zone number is sent.
            Data[3] = (byte)zonenum;
        }

        /// <summary>
        /// An activation addressed by zone and partition, as the other panels take it.
        /// </summary>
        /// <param name="netid">The message NET ID</param>
        /// <param name="authcode">The message authorization code</param>
        /// <param name="type">What the panel is asked to do</param>
        /// <param name="zonenum">The zone or output it acts on</param>
        /// <param name="partnum">The partition it acts on</param>
        public SystemStatusRemotePcActivationMessage(int netid, byte[] authcode, eRemoteActivationType type, int zonenum, int partnum)
            : base(netid, authcode)
        {
            Command = eHlxCommands.RemoteActivation;
            ExpectedResponse = eHlxCommands.ResponseFromPanelToManagementSoftware;
            Data = new byte[5];             // Authcode + activation + zone + partition
            Data[0] = AuthCode[0];
            Data[1] = AuthCode[1];
            Data[2] = (byte)type;
            Data[3] = (byte)zonenum;
            Data[4] = (byte)partnum;
        }

        /// <summary>
        /// Validated on first use of the type, like the other message classes.
        /// </summary>
        static SystemStatusRemotePcActivationMessage()
        {
            LicenseManager.Validate(typeof(SystemStatusRemotePcActivationMessage));
        }
    }
}
