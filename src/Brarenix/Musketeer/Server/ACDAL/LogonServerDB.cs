using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The server's logon heartbeat: one row per run of the server, written when it starts and
	/// updated while it lives.
	/// </summary>
	public class LogonServerDB : BaseDB<LogonServerDB>
	{
		protected override string[] Schema
		{
			get { return new[] { "CREATE TABLE IF NOT EXISTS LogonServer (ID INTEGER PRIMARY KEY, LogonTime INTEGER NOT NULL, LastInLiveTime INTEGER NOT NULL)" }; }
		}

		/// <summary>
		/// Writes a new row and returns its id.
		/// </summary>
		public int InsertLogonServer(LogonServerInfo info)
		{
			using (var con = Open())
			{
				Execute(con, "INSERT INTO LogonServer (LogonTime, LastInLiveTime) VALUES (@p0, @p1)", info.LogonTime.Ticks, info.LastInLiveTime.Ticks);
				using (var cmd = Command(con, "SELECT last_insert_rowid()", new object[0]))
					info.ID = System.Convert.ToInt32(cmd.ExecuteScalar());
			}
			return info.ID;
		}

		/// <summary>
		/// Rewrites the row of info.ID with the times of info.
		/// </summary>
		public void UpdateLogonServer(LogonServerInfo info)
		{
			Execute("UPDATE LogonServer SET LogonTime = @p0, LastInLiveTime = @p1 WHERE ID = @p2", info.LogonTime.Ticks, info.LastInLiveTime.Ticks, info.ID);
		}
	}
}
