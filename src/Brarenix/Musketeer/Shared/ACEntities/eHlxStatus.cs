using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// The state of an HLX panel's link, kept in its wStatus.
	/// </summary>
	[Serializable]
	public enum eHlxStatus : byte
	{
		Disabled,
		Running,
		ClosedPort,
		TimeOut,
		ModemNotFound,

		/// <summary>
		/// The panel reported a database version the server does not support: nothing but panel information and a
		/// firmware upgrade is sent to it.
		/// </summary>
		FoundLocked
	}
}
