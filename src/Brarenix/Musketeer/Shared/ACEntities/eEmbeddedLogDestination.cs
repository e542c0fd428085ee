using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// Where a log line of an AC-825 panel goes (first payload byte of LogMessageFromPanel); a set
	/// of flags, so one line may go to both.
	/// </summary>
	[Flags]
	public enum eEmbeddedLogDestination : byte
	{
		DebugUtility = 0x01,
		MessagesTable = 0x02
	}
}
