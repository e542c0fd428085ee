using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// The colours the client programs show events in, as ARGB values.
	/// </summary>
	[Serializable]
	public class ColorInfo : BaseEntityInfo
	{
		public int cAccessGranted;

		public int cAccessDenied;

		public int cAlarm;

		public int cSystem;
	}
}
