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
	}
}
