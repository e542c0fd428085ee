using System;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Shared.BrarenixSystemEventArgs
{
	/// <summary>
	/// A camera snapshot was stored, with the access or HLX event it belongs to.
	/// </summary>
	[Serializable]
	public class SnapshotReceivedEventArgs : EventArgs
	{
		public SnapshotReceivedEventArgs(CameraSnapshotsInfo snapshot, BaseEntityInfo evt)
		{
			Snapshot = snapshot;
			Event = evt;
		}

		public CameraSnapshotsInfo Snapshot { get; private set; }

		/// <summary>
		/// The access event (EventPanelInfo) or HLX event of the snapshot, or null.
		/// </summary>
		public BaseEntityInfo Event { get; private set; }
	}
}
