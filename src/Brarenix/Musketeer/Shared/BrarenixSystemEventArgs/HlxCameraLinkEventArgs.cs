using System;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Shared.BrarenixSystemEventArgs
{
	/// <summary>
	/// An HLX event ran a camera link: the panel, the camera, the link, the event, the snapshot
	/// taken (or null) and the video popup settings of the link.
	/// </summary>
	[Serializable]
	public class HlxCameraLinkEventArgs : EventArgs
	{
		public HlxCameraLinkEventArgs(AbstractHlxPanelInfo panel, BaseEntityInfo camera, HLXACLinkInfo link, HlxEventInfo evt, CameraSnapshotsInfo snapshot, HLXACLinkVideoPopupInfo[] popups)
		{
			Panel = panel;
			Camera = camera;
			Link = link;
			Event = evt;
			Snapshot = snapshot;
			Popups = popups;
		}

		public AbstractHlxPanelInfo Panel { get; private set; }

		public BaseEntityInfo Camera { get; private set; }

		public HLXACLinkInfo Link { get; private set; }

		public HlxEventInfo Event { get; private set; }

		public CameraSnapshotsInfo Snapshot { get; private set; }

		public HLXACLinkVideoPopupInfo[] Popups { get; private set; }
	}
}
