using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// A holiday of the guard-tour (DT) system.
	/// </summary>
	[Serializable]
	public class DTHolidayInfo : BaseEntityInfo
	{
	}
}
