using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// The kind of the source of a panel link (LinksPanelInfo.eSourceType).
	/// </summary>
	[Serializable]
	public enum eLinkSorce : byte
	{
		eLinkSource_InOut,
		READER1,
		OUTPUT_GROUP,
		GLOBAL_GROUP,
		ACCEPT_LINK,
		MESSAGE_LINK,
		TIMEZONE_LINK,
		ANTIPASSBACK_LINK
	}
}
