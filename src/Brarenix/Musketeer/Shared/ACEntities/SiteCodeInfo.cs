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

		/// <summary>
		/// The reader that accepts the site code.
		/// </summary>
		public int IdReader;

		/// <summary>
		/// The card type the site code is for.
		/// </summary>
		public eCardType eCardType;
	}
}
