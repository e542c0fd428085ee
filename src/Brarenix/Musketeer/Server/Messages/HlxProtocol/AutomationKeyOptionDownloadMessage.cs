/*
 * Builds an HLX message carrying the panel keypad PGM option: the first two auth code bytes, then
 * 1 if bPanelKeypadPGM is set, else 0.
 */
using Brarenix.Musketeer.Shared.ACEntities;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
	/// <summary>
	/// Summary description for AutomationKeyOptionDownloadMessage.
	/// </summary>
	public sealed class AutomationKeyOptionDownloadMessage : BaseHlxMessage
	{
		public AutomationKeyOptionDownloadMessage(int netid, byte[] authcode, HlxAutomationSettingsInfo info) : base(netid, authcode)
		{
			this.Command = eHlxCommands.SecurityCommandSentFromPanelToSecurityKeypad;
			this.ExpectedResponse = eHlxCommands.ResponseFromPanelToManagementSoftware;
			base.Data = new byte[3];
			base.Data[0] = this.AuthCode[0];
			base.Data[1] = this.AuthCode[1];
			// The option fills the whole third byte; no other bits are packed into it.
			base.Data[2] = (byte)(info.bPanelKeypadPGM ? 1 : 0);
		}
	}
}
