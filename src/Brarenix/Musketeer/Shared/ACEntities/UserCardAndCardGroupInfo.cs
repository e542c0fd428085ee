using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// A card-and-card group: users whose passage needs a second card of the group (a user's
	/// wCardAndCardGroup names it).
	/// </summary>
	[Serializable]
	public class UserCardAndCardGroupInfo : BaseEntityInfo
	{
	}
}
