using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// One automatic arming of an HLX panel.
	/// </summary>
	[Serializable]
	public class HlxAutoArmingInfo : BaseEntityInfo
	{
		/// <summary>
		/// The HLX panel it arms.
		/// </summary>
		public int IdPanel;
	}
}
