using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// Base of every entity the server keeps in its database and hands to clients and networks.
	/// </summary>
	[Serializable]
	public class BaseEntityInfo
	{
		public int ID;

		/// <summary>
		/// The entity's description, as the user named it.
		/// </summary>
		public string tDesc = string.Empty;
	}
}
