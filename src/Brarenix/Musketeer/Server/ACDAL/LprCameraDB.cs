namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The licence-plate cameras, kept by entity type.
	/// </summary>
	public class LprCameraDB : BaseDB<LprCameraDB>
	{
	}
}
