using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// The video a workstation pops up when an HLX access-control link fires.
	/// </summary>
	[Serializable]
	public class HLXACLinkVideoPopupInfo : BaseEntityInfo
	{
		/// <summary>
		/// The link (HLXACLinkInfo) that pops the video up.
		/// </summary>
		public int IdLink;

		/// <summary>
		/// The workstation that shows it.
		/// </summary>
		public string tPCName = string.Empty;
	}
}
