/*
 * Builds the same request as the authorization code download: a RequestLPACodesDownload command
 * with only the first two auth code bytes as data, expecting the panel's generic response; only
 * its own assembly can construct it.
 */
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Server.Messages.HlxProtocol;

namespace HlxAuthCodeMessages
{
	internal sealed class AuthCodeHlxMessage : Brarenix.Musketeer.Server.Messages.HlxProtocol.BaseHlxMessage
	{
		internal AuthCodeHlxMessage(int netid, byte[] authcode) : base(netid, authcode)
		{
			this.Command = eHlxCommands.RequestLPACodesDownload;
			this.ExpectedResponse = eHlxCommands.ResponseFromPanelToManagementSoftware;
			base.Data = new byte[2];
			base.Data[0] = this.AuthCode[0];
			base.Data[1] = this.AuthCode[1];
		}
	}
}
