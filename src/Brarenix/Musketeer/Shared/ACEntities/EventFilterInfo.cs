using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// An event filter: which panel's events a client computer does not show.
	/// </summary>
	[Serializable]
	public class EventFilterInfo : BaseEntityInfo
	{
		public int IdPanel;

		/// <summary>
		/// The computer the filter is for.
		/// </summary>
		public string tPCName = string.Empty;
	}
}
