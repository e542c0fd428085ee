using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// A link between an HLX alarm panel and an access-control panel.
	/// </summary>
	[Serializable]
	public class HLXACLinkInfo : BaseEntityInfo
	{
		/// <summary>
		/// The HLX panel of the link.
		/// </summary>
		public int IdHlxPanel;

		/// <summary>
		/// The access-control panel of the link.
		/// </summary>
		public int IdPanel;
	}
}
