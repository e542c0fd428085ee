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

		public override string ToString()
		{
			return "CanConnect=" + CanConnect + ", CanViewServerState=" + CanViewServerState + ", CanDoRestore=" + CanDoRestore +
				", CanDoUpgrade=" + CanDoUpgrade + ", CanWork=" + CanWork;
		}
	}
}
