using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// An access group: the readers its users may pass and when, kept as its reader time zones
	/// (AccReaderTZInfo).
	/// </summary>
	[Serializable]
	public class AccGrpInfo : BaseEntityInfo
	{
	}
}
