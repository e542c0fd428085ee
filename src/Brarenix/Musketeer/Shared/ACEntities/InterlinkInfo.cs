using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// A link between panels kept by the server.
	/// </summary>
	[Serializable]
	public class InterlinkInfo : BaseEntityInfo
	{
	}
}
