using System.ServiceModel;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Shared.ACCSInterface
{
	/// <summary>
	/// A client contract: read and set the level of the embedded log of an AC-825 network's panel.
	/// LogSeverity implements it.
	/// </summary>
	[ServiceContract]
	public interface IPanelLogSeverity
	{
		[OperationContract]
		eEmbeddedLogSeverity GetLogSeverity(int networkId);

		[OperationContract]
		bool SetLogSeverity(int networkId, eEmbeddedLogSeverity severity);
	}
}
