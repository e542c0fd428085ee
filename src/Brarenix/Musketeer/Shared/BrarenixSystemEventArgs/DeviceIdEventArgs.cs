using System;

namespace Brarenix.Musketeer.Shared.BrarenixSystemEventArgs
{
	/// <summary>
	/// A request concerning one device, by its id.
	/// </summary>
	[Serializable]
	public class DeviceIdEventArgs : EventArgs
	{
		public DeviceIdEventArgs(int id)
		{
			Id = id;
		}

		public int Id { get; private set; }
	}
}
