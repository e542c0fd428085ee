using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// The reason sent with a cancelled HLX firmware update.
	/// </summary>
	[Serializable]
	public enum eHlxFirmCancelOptions : byte
	{

	}
}
