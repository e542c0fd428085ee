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

		/// <summary>
		/// Stores a new server (the next free id) and returns it with its id.
		/// </summary>
		public ViTraxServerInfo InsertTraxServer(ViTraxServerInfo info)
		{
			info.ID = 0;
			Save("ViTraxServers", info);
			return info;
		}

		public void UpdateTraxServer(ViTraxServerInfo info)
		{
			if (GetTraxServerById(info.ID) == null)
				throw new System.ArgumentException("No ViTrax server " + info.ID);
			Save("ViTraxServers", info);
		}

		public void DeleteTraxServer(int id)
		{
			Delete("ViTraxServers", "ID = @p0", id);
		}
	}
}
