namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The cameras of the Dahua video recorders, kept by entity type.
	/// </summary>
	public class DaCameraDB : BaseDB<DaCameraDB>
	{
	}
}
