using System;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Shared.BrarenixSystemEventArgs
{
	/// <summary>
	/// The search for an HLX panel's line speed progressed.
	/// </summary>
	[Serializable]
	public class HlxSearchStatusEventArgs : EventArgs
	{
		public HlxSearchStatusEventArgs(int id, eBaudrateSearchStatus status, int baudrate)
		{
			ID = id;
			Status = status;
			Baudrate = baudrate;
		}

		public int ID { get; private set; }

		public eBaudrateSearchStatus Status { get; private set; }

		/// <summary>
		/// The speed found; 0 while searching and after a failure.
		/// </summary>
		public int Baudrate { get; private set; }
	}
}
