namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The operators of the guard-tour (DT) system, kept by entity type.
	/// </summary>
	public class DTOperatorDB : BaseDB<DTOperatorDB>
	{
	}
}
