using System;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// Thrown when the database is used before it has started.
	/// </summary>
	[Serializable]
	public class DBNotReadyException : Exception
	{
		public DBNotReadyException() : base("The database is not ready.")
		{
		}
	}
}
