namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The doors of the interlock groups, kept by entity type.
	/// </summary>
	public class InterlockGroupDoorDB : BaseDB<InterlockGroupDoorDB>
	{
	}
}
