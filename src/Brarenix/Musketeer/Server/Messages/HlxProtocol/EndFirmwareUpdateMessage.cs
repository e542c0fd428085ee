/*
 * Builds the HLX firmware-end message, whose data is only the first two auth code bytes; it
 * expects the panel's generic response, and authcode needs at least two bytes.
 */
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
	/// <summary>
	/// Summary description for EndFirmwareUpdateMessage.
	/// </summary>
	public sealed class EndFirmwareUpdateMessage : BaseHlxMessage
	{
		public EndFirmwareUpdateMessage(int netid, byte[] authcode) : base(netid, authcode)
		{
			this.Command = eHlxCommands.FirmwareEndCommandSentFromPanelToSecurityKeypadAndExpanderModules;
			this.ExpectedResponse = eHlxCommands.ResponseFromPanelToManagementSoftware;
			base.Data = new byte[2];
			base.Data[0] = this.AuthCode[0];
			base.Data[1] = this.AuthCode[1];
		}
	}
}
