namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// Reason byte of an AC-825 NACK (first payload byte of 0x82; the second is the refused command).
	/// </summary>
	public enum NackCodes : byte
	{
		CMD_PARSING_FALED = 1,
		CMD_NOT_SUPPORTED,
		WIZNET_DEVICE_PROB,
		MEMORY_OVERWRITE,
		GENERAL_PROBLEM,
		ADDRRESS_NOT_EXIST,
		WIZNET_PROBLEM,
		OVERWRITE_READER_MODE,
		REPLACE_EXT_805_UPLOAD_NOT_COMPLETED
	}
}
