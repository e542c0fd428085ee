using System;

namespace Brarenix.Musketeer.Shared.BrarenixSystemEventArgs
{
	/// <summary>
	/// A request concerning one device, by its id.
	/// </summary>
	[Serializable]
	public class DeviceIdEventArgs : EventArgs
	{
	}
}
