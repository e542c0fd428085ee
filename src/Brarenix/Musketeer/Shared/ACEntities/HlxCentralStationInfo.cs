using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// The central-station reporting settings of an HLX panel; its ID is the panel's.
	/// </summary>
	[Serializable]
	public class HlxCentralStationInfo : BaseEntityInfo
	{
	}
}
