using System;
using Resources;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;

namespace Brarenix.Musketeer.Server
{
	/// <summary>
	/// The facade members of users, global anti-passback, the HLX links and settings, the
	/// HikVision recorders and cameras, reader access and formats, and the settings file, that
	/// those pieces call and no piece holds.
	/// </summary>
	public sealed partial class ServerDatabase
	{
		/// <summary>
		/// The name the HLX link and settings members track their calls and log their errors
		/// under.
		/// </summary>
		private const string TAG_INTERF = "ServerDatabase.HLX";

		/// <summary>
		/// The class tag of their error log entries: the one the other members log under
		/// (a hidden resource token, never its text).
		/// </summary>
		private static readonly string TAG_EXCEPTION = CryptoHelper.LookupString(16914);

		/// <summary>
		/// The listeners of IniSettingsChanged.
		/// </summary>
		private EventHandler iniSettingsChangedHandler;

		/// <summary>
		/// The listeners of ResetCounter.
		/// </summary>
		private EventHandler<EntityEventArgs> resetCounterHandler;

		/// <summary>
		/// The listeners of StartReceiveEventsHlx.
		/// </summary>
		private EventHandler<DeviceIdEventArgs> startReceiveEventsHandler;

		/// <summary>
		/// Checks, before a user is deleted, that no database job (backup, restore, clear,
		/// import) holds the database: a user is not deleted from a database being replaced.
		/// </summary>
		private void PrepareEmployeeDeletion()
		{
			if (DbBlocked)
				throw new DBNotReadyException();
		}

		/// <summary>
		/// Called when event numbers stop being buffered: the numbers still buffered are written
		/// now, after the buffered events, so that none is lost and no stored number runs ahead of
		/// the events before it.
		/// </summary>
		private void ResetEventNumbers()
		{
			SaveEvents();
		}
	}
}
