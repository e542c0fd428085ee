namespace Brarenix.Musketeer.Server
{
	/// <summary>
	/// A debugging command a client sends to the server.
	/// </summary>
	public enum eDebugCommand
	{
		ChangeBaudrate
	}
}
