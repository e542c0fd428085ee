using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// The readers a client chooses from for an access group.
	/// </summary>
	[Serializable]
	public class AccessGroupReadersInfo : BaseEntityInfo
	{
		/// <summary>
		/// Every reader.
		/// </summary>
		public ReaderInfo[] Readers = new ReaderInfo[0];
	}
}
