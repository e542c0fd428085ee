using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// A field that the site adds to the user record; its name is tDesc.
	/// </summary>
	[Serializable]
	public class UserFieldInfo : BaseEntityInfo
	{
		/// <summary>
		/// True when the field takes its values from a list (UserFieldListInfo).
		/// </summary>
		public bool bList;
	}
}
