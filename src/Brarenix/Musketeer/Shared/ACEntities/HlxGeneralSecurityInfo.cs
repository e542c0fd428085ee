using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// The general security settings of an HLX panel (ID is the panel's), as the panel uploads them and takes them back: the
	/// server does not read the block.
	/// </summary>
	[Serializable]
	public class HlxGeneralSecurityInfo : BaseEntityInfo
	{
		public byte[] Data = new byte[0];
	}
}
