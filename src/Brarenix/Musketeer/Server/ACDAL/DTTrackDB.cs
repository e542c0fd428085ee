namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The tracks of the guard-tour (DT) system, kept by entity type.
	/// </summary>
	public class DTTrackDB : BaseDB<DTTrackDB>
	{
	}
}
