using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// A block of an HLX panel's information or settings to ask it for or send it.
	/// </summary>
	[Serializable]
	public enum eHlxActions
	{
	}
}
