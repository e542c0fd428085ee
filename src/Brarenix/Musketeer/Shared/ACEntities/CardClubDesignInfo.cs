using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// A design of a club card to print.
	/// </summary>
	[Serializable]
	public class CardClubDesignInfo : BaseEntityInfo
	{
	}
}
