using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// The delays of an HLX panel (ID is the panel's), as the panel uploads them and takes them back: the
	/// server does not read the block.
	/// </summary>
	[Serializable]
	public class HlxDelaysInfo : BaseEntityInfo
	{
		public byte[] Data = new byte[0];
	}
}
