using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// What a backup or clear of the database takes.
	/// </summary>
	[Serializable]
	public enum eBackupType
	{
		All
	}
}
