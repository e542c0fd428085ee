using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// One rule of an access group: the time zone in which its users may pass a reader.
	/// </summary>
	[Serializable]
	public class AccReaderTZInfo : BaseEntityInfo
	{
		/// <summary>
		/// The access group the rule belongs to.
		/// </summary>
		public int IdAccessGroup;

		/// <summary>
		/// The time zone; 0 is "never".
		/// </summary>
		public int IdTimeZone;

		public int IdReader;
	}
}
