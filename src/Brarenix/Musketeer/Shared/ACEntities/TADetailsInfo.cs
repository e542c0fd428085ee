using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// One passage of a user at a time-attendance reader, under the report day it belongs to.
	/// </summary>
	[Serializable]
	public class TADetailsInfo : BaseEntityInfo
	{
		public long IdPreview;

		public int IdReader;

		public DateTime dtEvent;

		/// <summary>
		/// True for an entry, false for an exit.
		/// </summary>
		public bool bIn;

		/// <summary>
		/// True when the passage was entered or corrected by hand.
		/// </summary>
		public bool bManual;
	}
}
