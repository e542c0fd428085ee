using System;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Shared.BrarenixSystemEventArgs
{
	/// <summary>
	/// An action (arm, disarm, bypass, …) the management software asks an HLX panel to take.
	/// </summary>
	[Serializable]
	public class HlxRemotePCActivationEventArgs : EventArgs
	{
		public HlxRemotePCActivationEventArgs(int id, eRemoteActivationType activationType, int zoneNumber, int partitionNumber)
		{
			ID = id;
			ActivationType = activationType;
			ZoneNumber = zoneNumber;
			PartitionNumber = partitionNumber;
		}

		/// <summary>
		/// The HLX panel.
		/// </summary>
		public int ID { get; private set; }

		public eRemoteActivationType ActivationType { get; private set; }

		/// <summary>
		/// The zone or output the action concerns.
		/// </summary>
		public int ZoneNumber { get; private set; }

		public int PartitionNumber { get; private set; }
	}
}
