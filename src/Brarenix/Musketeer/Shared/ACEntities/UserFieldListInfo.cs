using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// One value of the list of a user field; the value is tDesc.
	/// </summary>
	[Serializable]
	public class UserFieldListInfo : BaseEntityInfo
	{
		public int IdField;
	}
}
