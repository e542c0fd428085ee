using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// The answer of a panel's bootloader to a firmware block, read from the first payload byte of the reply. 0 accepts the block.
	/// </summary>
	[Serializable]
	public enum eFirmwareAck : byte
	{
		// The block was programmed (the panel's normal answer).
		Ok = 0,
		AddrFlashFailed = 1,
		BadAddress,
		BadChecksum,
		Failed,
		InvalidImage,
		LoaderNotRun,
		MessageIncorrect,
		ModeIncorrect,
		Unknown
	}
}
