using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// What the management software asks an HLX panel to do remotely; the value is sent as one byte, followed by
	/// the zone (or output) it acts on.
	/// </summary>
	[Serializable]
	public enum eRemoteActivationType : byte
	{
		Disarm,
		Arm,
		HomeArm,
		BypassZone,
		UnbypassZone,
		PgmOn,
		PgmOff
	}
}
