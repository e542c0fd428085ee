using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// What a workstation shows of the passages at a reader.
	/// </summary>
	[Serializable]
	public class ReaderAccessInfo : BaseEntityInfo
	{
		public int IdReader;

		/// <summary>
		/// The workstation.
		/// </summary>
		public string tPCName = string.Empty;

		/// <summary>
		/// Whether a client pops the reader's camera up on its events.
		/// </summary>
		public bool bPopupEnabled;
	}
}
