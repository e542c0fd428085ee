namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The server's database facade as the data layer knows it.
	/// </summary>
	public interface IServerDB
	{
	}
}
