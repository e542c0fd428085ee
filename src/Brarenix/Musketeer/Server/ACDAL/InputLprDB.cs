namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The inputs that trigger a licence-plate reading, kept by entity type.
	/// </summary>
	public class InputLprDB : BaseDB<InputLprDB>
	{
	}
}
