using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// A site code a reader accepts.
	/// </summary>
	[Serializable]
	public class SiteCodeInfo : BaseEntityInfo
	{
		public int IdSiteCode;
	}
}
