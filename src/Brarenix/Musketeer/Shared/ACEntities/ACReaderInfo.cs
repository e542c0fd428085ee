using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// The access-control reader a biometric terminal is bound to.
	/// </summary>
	[Serializable]
	public class ACReaderInfo
	{
		/// <summary>
		/// The reader's id (ReaderInfo.ID).
		/// </summary>
		public int ReaderID;
	}
}
