using System;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Shared.BrarenixSystemEventArgs
{
	/// <summary>
	/// A camera started or stopped recording: the camera, its popup options and the event stored
	/// for it.
	/// </summary>
	[Serializable]
	public class RecordStatusReceivedEventArgs : EventArgs
	{
		public RecordStatusReceivedEventArgs(BaseEntityInfo camera, bool recording, CameraOptionsInfo[] options, EventPanelInfo evt)
		{
			Camera = camera;
			Recording = recording;
			Options = options;
			Event = evt;
		}

		public BaseEntityInfo Camera { get; private set; }

		public bool Recording { get; private set; }

		public CameraOptionsInfo[] Options { get; private set; }

		public EventPanelInfo Event { get; private set; }
	}
}
