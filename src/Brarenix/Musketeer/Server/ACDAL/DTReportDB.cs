namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The reports of the guard-tour (DT) system, kept by entity type.
	/// </summary>
	public class DTReportDB : BaseDB<DTReportDB>
	{
	}
}
