namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The Dahua video recorders (NVR servers), kept by entity type.
	/// </summary>
	public class DaServerDB : BaseDB<DaServerDB>
	{
	}
}
