namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The readers of the guard-tour (DT) system, kept by entity type.
	/// </summary>
	public class DTReaderDB : BaseDB<DTReaderDB>
	{
	}
}
