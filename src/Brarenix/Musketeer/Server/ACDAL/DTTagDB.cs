namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The tags and reports of the guard-tour (DT) system, kept by entity type.
	/// </summary>
	public class DTTagDB : BaseDB<DTTagDB>
	{
	}
}
