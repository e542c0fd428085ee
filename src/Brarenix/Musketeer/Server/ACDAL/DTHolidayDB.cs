namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The holidays of the guard-tour (DT) system, kept by entity type.
	/// </summary>
	public class DTHolidayDB : BaseDB<DTHolidayDB>
	{
	}
}
