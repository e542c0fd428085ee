using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// A client computer that shows the alarm of a panel link.
	/// </summary>
	[Serializable]
	public class LinkAlarmPCInfo : BaseEntityInfo
	{
		/// <summary>
		/// The link (LinksPanelInfo) whose alarm is shown.
		/// </summary>
		public int IdLink;

		/// <summary>
		/// The link's panel.
		/// </summary>
		public int IdPanel;

		public string tPCName = string.Empty;

		/// <summary>
		/// Whether the link activates the camera on the PC.
		/// </summary>
		public bool bCamera;
	}
}
