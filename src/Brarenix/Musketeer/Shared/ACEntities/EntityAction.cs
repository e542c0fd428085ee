using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// What happened to the entities of a change notice.
	/// </summary>
	[Serializable]
	public enum EntityAction
	{
		Insert,
		Update,
		Delete
	}
}
