using System;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Shared.BrarenixSystemEventArgs
{
	/// <summary>
	/// Events read from an HLX panel's event log, one page of 31.
	/// </summary>
	[Serializable]
	public class HlxEventsReceivedEventArgs : EventArgs
	{
		public HlxEventsReceivedEventArgs(HlxEventInfo[] events, int id, int offset, bool pooling)
		{
			Events = events;
			ID = id;
			Offset = offset;
			Pooling = pooling;
		}

		public HlxEventInfo[] Events { get; set; }

		public int ID { get; private set; }

		/// <summary>
		/// The page of the log.
		/// </summary>
		public int Offset { get; private set; }

		/// <summary>
		/// True when the network read the log by itself, false when a user asked for it.
		/// </summary>
		public bool Pooling { get; private set; }
	}
}
