namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The networks of the guard-tour (DT) system, kept by entity type.
	/// </summary>
	public class DTNetworksDB : BaseDB<DTNetworksDB>
	{
	}
}
