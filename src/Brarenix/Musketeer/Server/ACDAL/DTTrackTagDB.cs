namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The tags of the tracks of the guard-tour (DT) system, kept by entity type.
	/// </summary>
	public class DTTrackTagDB : BaseDB<DTTrackTagDB>
	{
	}
}
