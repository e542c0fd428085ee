using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
	/// <summary>
	/// Summary description for DownloadBlockFirmwareMessage.
	/// </summary>
	public sealed class DownloadBlockFirmwareMessage : BaseHlxMessage
	{
	}
}
