namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The global settings of the guard-tour (DT) system, kept by entity type.
	/// </summary>
	public class DTGlobalsDB : BaseDB<DTGlobalsDB>
	{
	}
}
