using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// Reader operation mode; FollowTimeZone makes the reader follow its time zone.
	/// </summary>
	[Serializable]
	public enum eOperationMode : byte
	{
		FollowTimeZone,
		ProprtyEnhanced
	}
}
