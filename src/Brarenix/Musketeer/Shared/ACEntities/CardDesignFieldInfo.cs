using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// A field of a card design to print.
	/// </summary>
	[Serializable]
	public class CardDesignFieldInfo : BaseEntityInfo
	{
	}
}
