namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The guards of the guard-tour (DT) system, kept by entity type.
	/// </summary>
	public class DTUserDB : BaseDB<DTUserDB>
	{
	}
}
