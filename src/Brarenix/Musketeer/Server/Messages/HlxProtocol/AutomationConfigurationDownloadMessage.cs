using Brarenix.Musketeer.Shared.ACEntities;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
	/// <summary>
	/// Summary description for AutomationConfigurationDownloadMessage.
	/// </summary>
	public sealed class AutomationConfigurationDownloadMessage : BaseHlxMessage
	{
		/// <summary>
		/// Data is the first two auth code bytes, then the device (0 or 1, as in
		/// AutomationConfigurationRequestMessage), then wActivation, wMode, wPulseTime and 1 or 0 for
		/// bInverted. After the two auth code bytes this is the automation configuration block the
		/// panel uploads, which starts with the device it describes.
		/// </summary>
		public AutomationConfigurationDownloadMessage(int netid, byte[] authcode, HlxPGMInfo info, byte device) : base(netid, authcode)
		{
			this.Command = eHlxCommands.MSG_HLX_AUTOMATIONCONFIGDOWN;
			this.ExpectedResponse = eHlxCommands.ResponseFromPanelToManagementSoftware;
			base.Data = new byte[7];
			base.Data[0] = this.AuthCode[0];
			base.Data[1] = this.AuthCode[1];
			base.Data[2] = device;
			base.Data[3] = info.wActivation;
			base.Data[4] = info.wMode;
			base.Data[5] = info.wPulseTime;
			base.Data[6] = (byte)(info.bInverted ? 1 : 0);
		}
	}
}
