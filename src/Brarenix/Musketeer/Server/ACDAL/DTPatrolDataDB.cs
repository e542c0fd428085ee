namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The recorded patrol data of the guard-tour (DT) system, kept by entity type.
	/// </summary>
	public class DTPatrolDataDB : BaseDB<DTPatrolDataDB>
	{
	}
}
