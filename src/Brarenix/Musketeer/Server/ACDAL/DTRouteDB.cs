namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The routes of the guard-tour (DT) system, kept by entity type.
	/// </summary>
	public class DTRouteDB : BaseDB<DTRouteDB>
	{
	}
}
