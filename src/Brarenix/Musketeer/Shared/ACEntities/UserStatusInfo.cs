using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// What a panel reports of one user: the user's counter.
	/// </summary>
	[Serializable]
	public class UserStatusInfo : BaseEntityInfo
	{
		public int PanelId;

		/// <summary>
		/// The user, 0 when the panel's slot names no known user.
		/// </summary>
		public int IdEmp;

		/// <summary>
		/// True when the counter is set for the user.
		/// </summary>
		public bool bCounter;

		public int iCounter;

		/// <summary>
		/// Whether the panel reported a counter it can't hold (negative).
		/// </summary>
		public bool UserCounerInvalid()
		{
			return bCounter && iCounter < 0;
		}
	}
}
