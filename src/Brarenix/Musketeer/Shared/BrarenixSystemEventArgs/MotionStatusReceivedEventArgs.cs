using System;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Shared.BrarenixSystemEventArgs
{
	/// <summary>
	/// A camera started or stopped seeing motion: the camera, its popup options, the event stored
	/// for it and the snapshot taken (or null).
	/// </summary>
	[Serializable]
	public class MotionStatusReceivedEventArgs : EventArgs
	{
		public MotionStatusReceivedEventArgs(BaseEntityInfo camera, bool motion, CameraOptionsInfo[] options, EventPanelInfo evt, CameraSnapshotsInfo snapshot)
		{
			Camera = camera;
			Motion = motion;
			Options = options;
			Event = evt;
			Snapshot = snapshot;
		}

		public BaseEntityInfo Camera { get; private set; }

		public bool Motion { get; private set; }

		public CameraOptionsInfo[] Options { get; private set; }

		public EventPanelInfo Event { get; private set; }

		public CameraSnapshotsInfo Snapshot { get; private set; }
	}
}
