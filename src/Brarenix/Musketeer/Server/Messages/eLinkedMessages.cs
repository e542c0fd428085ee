namespace Brarenix.Musketeer.Server.Messages
{
	/// <summary>
	/// The linked (multi-part) messages that take their priority from the message priority table
	/// rather than from their command. The AC-215 names start with e, the AC-825 ones with sl.
	/// </summary>
	public enum eLinkedMessages
	{
		eInitPanelMessage,
		eFullUpdateReaderMessage,
		eUpdateFirmwareMessage,
		slInitPanelMessage,
		slFullUpdateReaderMessage,
		UpdateInputsConfigurations,
		InOuts,
		ProgramAC825,
		ProgramAC825Extensions
	}
}
