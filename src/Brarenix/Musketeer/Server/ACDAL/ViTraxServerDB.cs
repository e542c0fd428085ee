using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The ViTrax video servers.
	/// </summary>
	public class ViTraxServerDB : BaseDB<ViTraxServerDB>
	{
		protected override string[] Schema
		{
			get { return new[] { EntityTable("ViTraxServers") }; }
		}

		public override int GetFreeID()
		{
			return FreeId("ViTraxServers");
		}

		public ViTraxServerInfo[] GetTraxServers()
		{
			return Select<ViTraxServerInfo>("ViTraxServers");
		}

		public ViTraxServerInfo GetTraxServerById(int id)
		{
			return SelectById<ViTraxServerInfo>("ViTraxServers", id);
		}
	}
}
