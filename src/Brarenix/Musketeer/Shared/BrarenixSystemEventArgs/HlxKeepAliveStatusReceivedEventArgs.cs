using System;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Shared.BrarenixSystemEventArgs
{
	/// <summary>
	/// The status of the partitions of an HLX panel, from its keep-alive answer.
	/// </summary>
	[Serializable]
	public class HlxKeepAliveStatusReceivedEventArgs : EventArgs
	{
		public HlxKeepAliveStatusReceivedEventArgs(HlxKeepAliveStatusInfo[] statuses, int id)
		{
			Statuses = statuses;
			ID = id;
		}

		/// <summary>
		/// One status per partition, from partition 1.
		/// </summary>
		public HlxKeepAliveStatusInfo[] Statuses { get; private set; }

		public int ID { get; private set; }
	}
}
