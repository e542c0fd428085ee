using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// An event a panel is told not to report: its byte and bit in the filter.
	/// </summary>
	[Serializable]
	public class PanelFilterInfo : BaseEntityInfo
	{
		public int ByteFilter;

		public int BitFilter;

		/// <summary>
		/// The panel told.
		/// </summary>
		public int IdPanel;
	}
}
