namespace Brarenix.Musketeer.Shared.RILShared
{
	/// <summary>
	/// Markers of protocol-trace lines: what the line is about.
	/// </summary>
	public enum ePROTOCOL_TRACING
	{
		AC215,
		_SEND,
		eERROR
	}
}
