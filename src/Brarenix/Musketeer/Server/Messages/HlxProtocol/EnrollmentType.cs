using System;

namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
	/// <summary>
	/// The enrolment sections an HLX panel is asked for, one request each.
	/// </summary>
	[Serializable]
	public enum EnrollmentType : byte
	{
		HISTORY,
		BUILDING,
		DEVICES,
		EXPANDERS
	}
}
