using System;

namespace Brarenix.Musketeer.Server
{
	/// <summary>
	/// Facade members of time attendance that the built code uses and no first-commit piece holds.
	/// </summary>
	public sealed partial class ServerDatabase
	{
		/// <summary>
		/// The name the time-attendance members give as the source of their error-log entries.
		/// </summary>
		private static string ApplicationName
		{
			get { return typeof(ServerDatabase).Assembly.GetName().Name; }
		}
	}
}
