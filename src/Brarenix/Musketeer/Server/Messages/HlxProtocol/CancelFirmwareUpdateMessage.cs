/*
 * Builds the HLX firmware-cancel message: the first two auth code bytes followed by the cancel
 * option as one byte, answered by the panel's generic response.
 */
using Brarenix.Musketeer.Shared.ACEntities;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
	/// <summary>
	/// Summary description for CancelFirmwareUpdateMessage.
	/// </summary>
	public sealed class CancelFirmwareUpdateMessage : BaseHlxMessage
	{
		public CancelFirmwareUpdateMessage(int netid, byte[] authcode, eHlxFirmCancelOptions opt) : base(netid, authcode)
		{
			this.Command = eHlxCommands.FirmwareCancelCommandSentFromPanelToSecurityKeypadAndExpanderModules;
			this.ExpectedResponse = eHlxCommands.ResponseFromPanelToManagementSoftware;
			base.Data = new byte[3];
			base.Data[0] = this.AuthCode[0];
			base.Data[1] = this.AuthCode[1];
			// The option enum value is cast straight to a byte, so only its low 8 bits are sent.
			base.Data[2] = (byte)opt;
		}
	}
}
