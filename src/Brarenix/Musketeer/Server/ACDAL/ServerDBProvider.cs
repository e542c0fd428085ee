namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// Hands the server's database facade to those that serve it, such as the client API.
	/// </summary>
	public sealed class ServerDBProvider
	{
		public static ServerDBProvider Current { get; } = new ServerDBProvider();

		/// <summary>
		/// The facade set by SetDBContext, or null before the database is made.
		/// </summary>
		public IServerDB DBContext { get; private set; }

		public void SetDBContext(IServerDB context)
		{
			DBContext = context;
		}
	}
}
