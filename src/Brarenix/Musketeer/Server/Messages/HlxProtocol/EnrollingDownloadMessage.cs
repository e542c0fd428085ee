using Brarenix.Musketeer.Shared.ACEntities;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
	/// <summary>
	/// Summary description for EnrollingDownloadMessage.
	/// </summary>
	public sealed class EnrollingDownloadMessage : BaseHlxMessage
	{
		/// <summary>
		/// Data is the first two auth code bytes, then the section type (as in
		/// EnrollingRequestMessage), then the section's bytes as the panel uploaded them. After the
		/// two auth code bytes this is the enrolling block the panel uploads for that section.
		/// </summary>
		public EnrollingDownloadMessage(int netid, byte[] authcode, HlxEnrollmentInfo info, EnrollmentType type) : base(netid, authcode)
		{
			this.Command = eHlxCommands.MSG_HLX_ENROLLINGDOWN;
			this.ExpectedResponse = eHlxCommands.ResponseFromPanelToManagementSoftware;
			byte[] section;
			switch (type)
			{
				case EnrollmentType.HISTORY:
					section = info.History;
					break;
				case EnrollmentType.BUILDING:
					section = info.Building;
					break;
				case EnrollmentType.DEVICES:
					section = info.Devices;
					break;
				default:
					section = info.Expanders;
					break;
			}
			section = section ?? new byte[0];
			base.Data = new byte[section.Length + 3];
			base.Data[0] = this.AuthCode[0];
			base.Data[1] = this.AuthCode[1];
			base.Data[2] = (byte)type;
			for (int i = 0; i < section.Length; i++)
			{
				base.Data[i + 3] = section[i];
			}
		}
	}
}
