using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// The run settings of the installation: the versions of the database and of the server that
	/// last wrote it, the language and cultures, and the options the server reads at start.
	/// </summary>
	[Serializable]
	public class RunInfo : BaseEntityInfo
	{
		/// <summary>
		/// The database schema version this server works with.
		/// </summary>
		public const int iVersionDBCurrent = 1;

		/// <summary>
		/// The version of this server.
		/// </summary>
		public const int iVersionServerCurrent = 1;

		/// <summary>
		/// The schema version of the database.
		/// </summary>
		public int iVersionDB = iVersionDBCurrent;

		/// <summary>
		/// The version of the server that last upgraded the database.
		/// </summary>
		public int iVersionServer = iVersionServerCurrent;

		public eLanguage iLanguage = eLanguage.English;

		/// <summary>
		/// The formatting culture, by name (e.g. "en-US").
		/// </summary>
		public string Culture = "en-US";

		/// <summary>
		/// The neutral UI culture, by name (e.g. "en").
		/// </summary>
		public string NeitralCulture = "en";

		/// <summary>
		/// Whether downloads that succeeded are written to the message log too.
		/// </summary>
		public bool bShowdownloadSucceed;

		public bool bSavePanelFailedMessages;

		public bool bPopupOnCommunicationLost;

		/// <summary>
		/// Whether employee photos are kept in files rather than in the database.
		/// </summary>
		public bool bExternalPhotos;

		/// <summary>
		/// The versions of this run info as text: "server.database".
		/// </summary>
		public string FullVersion()
		{
			return iVersionServer + "." + iVersionDB;
		}

		/// <summary>
		/// The versions of this server as text: "server.database".
		/// </summary>
		public string FullVersionCurrent()
		{
			return iVersionServerCurrent + "." + iVersionDBCurrent;
		}

		/// <summary>
		/// Whether the TimeKeeper synchronisation runs.
		/// </summary>
		public bool bTimeKeeper;

		/// <summary>
		/// Whether card numbers are shown in hexadecimal (CardInfo.HexValue).
		/// </summary>
		public bool bHEXACardsPresentation;
	}
}
