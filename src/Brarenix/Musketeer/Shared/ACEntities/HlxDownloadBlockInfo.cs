using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	[Serializable]
	public class HlxDownloadBlockInfo : BaseEntityInfo
	{
	}
}
