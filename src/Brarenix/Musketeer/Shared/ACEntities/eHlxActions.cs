using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// A block of an HLX panel's information or settings to ask it for or send it.
	/// </summary>
	[Serializable]
	public enum eHlxActions
	{
		// Read from the panel (ServerDatabase.SendRequest).
		PathwayInformation,
		FullPanelInformation,
		ZoneInformation,
		EnrollingInformation,
		SecurityConfiguration,
		CommunicationConfiguration,
		AutomationConfiguration,
		MessagesConfiguration,

		// Written to the panel (ServerDatabase.SendUpdate).
		DownloadInfo,
		EnrollingDownload,
		SecurityInfoDownload,
		CommDownload,
		AutomationConfig,
		MessagesConfig
	}
}
