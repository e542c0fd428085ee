using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// How an HLX panel or partition is armed; two bits of its status byte.
	/// </summary>
	[Serializable]
	public enum eArmMode : byte
	{
		Disarmed,
		Armed,
		HomeArmed
	}
}
