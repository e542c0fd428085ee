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
	}
}
