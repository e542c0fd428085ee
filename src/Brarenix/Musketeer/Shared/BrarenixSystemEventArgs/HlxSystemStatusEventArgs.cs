using System;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Shared.BrarenixSystemEventArgs
{
	/// <summary>
	/// The system status of an HLX panel, with its clock, to send it.
	/// </summary>
	[Serializable]
	public class HlxSystemStatusEventArgs : EventArgs
	{
		public HlxSystemStatusEventArgs(int id, TimeSpan timespan)
		{
			ID = id;
			Timespan = timespan;
		}

		/// <summary>
		/// The HLX panel.
		/// </summary>
		public int ID { get; private set; }

		/// <summary>
		/// The offset of the panel's clock.
		/// </summary>
		public TimeSpan Timespan { get; private set; }
	}
}
