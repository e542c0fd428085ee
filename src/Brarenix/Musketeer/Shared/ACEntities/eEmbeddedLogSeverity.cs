namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// Level of the embedded log of an AC-825 panel: the byte of SetLogSeverityMessage and of the
	/// panel's LOG_SEVERITY answer, and the severity byte of its log lines (LogMessageFromPanel).
	/// LS_NO_LOG is also what LogSeverity.GetLogSeverity returns when the panel gives no answer.
	/// </summary>
	public enum eEmbeddedLogSeverity : byte
	{
		LS_NO_LOG = 0,
		Info = 1
	}
}
