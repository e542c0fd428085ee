/*
 * Builds the HLX RequestLPACodesDownload request, whose data is only the first two auth code
 * bytes, and expects the panel's generic response.
 */
using Brarenix.Musketeer.Shared.ACEntities;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
	/// <summary>
	/// Summary description for AuthorizationCodeDownloadMessage.
	/// </summary>
	public sealed class AuthorizationCodeDownloadMessage : BaseHlxMessage
	{
		public AuthorizationCodeDownloadMessage(int netid, byte[] authcode) : base(netid, authcode)
		{
			this.Command = eHlxCommands.RequestLPACodesDownload;
			this.ExpectedResponse = eHlxCommands.ResponseFromPanelToManagementSoftware;
			// authcode must hold at least two bytes, or the copies below throw.
			base.Data = new byte[2];
			base.Data[0] = this.AuthCode[0];
			base.Data[1] = this.AuthCode[1];
		}
	}
}
