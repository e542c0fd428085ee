using Brarenix.Musketeer.Server.ACDAL;

namespace Brarenix.Musketeer.Server
{
	/// <summary>
	/// Members of the facade that the engine's pieces call (those not in ServerDatabase.Engine.cs).
	/// </summary>
	public sealed partial class ServerDatabase
	{
		public LPCredentialDB LPCredentialDBService
		{
			get { return LPCredentialDB.Instance; }
		}
	}
}
