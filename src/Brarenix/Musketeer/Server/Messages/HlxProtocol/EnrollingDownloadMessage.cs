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
	}
}
