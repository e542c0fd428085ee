using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// One numbered block of a file or firmware image sent to an HLX panel.
	/// </summary>
	[Serializable]
	public class HlxDownloadBlockInfo : BaseEntityInfo
	{
		/// <summary>
		/// The block's number, from 1; it is sent as a big-endian 16-bit value.
		/// </summary>
		public int iBlockNumber;

		/// <summary>
		/// The block's bytes; the last block of an image may be shorter than the others.
		/// </summary>
		public byte[] fwdata = new byte[0];
	}
}
