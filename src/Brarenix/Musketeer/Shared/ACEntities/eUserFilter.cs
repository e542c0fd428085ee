using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// Which users a search of users returns besides those its criteria match.
	/// </summary>
	[Serializable]
	public enum eUserFilter
	{
	}
}
