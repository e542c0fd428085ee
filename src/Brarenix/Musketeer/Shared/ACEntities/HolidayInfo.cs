using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// A holiday.
	/// </summary>
	[Serializable]
	public class HolidayInfo : BaseEntityInfo
	{
		public DateTime dtDate;

		/// <summary>
		/// Set when the holiday comes again every year.
		/// </summary>
		public bool bEvery;

		/// <summary>
		/// Set while the holiday is in force; the panels and the time-zone checks take only these.
		/// </summary>
		public bool bEnabled = true;
	}
}
