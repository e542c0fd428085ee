using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// What the server's database login may do.
	/// </summary>
	[Serializable]
	public class SqlRightsInfo
	{
		public bool CanConnect;

		public bool CanViewServerState;

		public bool CanDoRestore;

		public bool CanDoUpgrade;

		/// <summary>
		/// Whether the login may read and write the tables, which the server needs to start.
		/// </summary>
		public bool CanWork;

		/// <summary>
		/// Whether the login may back the database up (and clear old events).
		/// </summary>
		public bool CanDoBackup;

		/// <summary>
		/// Whether the login administers the database server (needed to export).
		/// </summary>
		public bool IsSysAdmin;

		public override string ToString()
		{
			return "CanConnect=" + CanConnect + ", CanViewServerState=" + CanViewServerState + ", CanDoRestore=" + CanDoRestore +
				", CanDoUpgrade=" + CanDoUpgrade + ", CanWork=" + CanWork + ", CanDoBackup=" + CanDoBackup + ", IsSysAdmin=" + IsSysAdmin;
		}
	}
}
