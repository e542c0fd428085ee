using System;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Shared.BrarenixSystemEventArgs
{
	/// <summary>
	/// An event of the devices as the server pushes it to its clients: the command that caused
	/// it, the entities it concerns, whether it was received from a device, and when it was fired.
	/// </summary>
	[Serializable]
	public class DeviceEventArgs : EventArgs
	{
		public DeviceEventArgs(AC215Commands command, BaseEntityInfo[] entityArr, bool received)
		{
			Command = command;
			EntityArr = entityArr;
			Received = received;
			TimeStamp = DateTime.Now;
		}

		public AC215Commands Command { get; private set; }

		public BaseEntityInfo[] EntityArr { get; private set; }

		public bool Received { get; private set; }

		public DateTime TimeStamp { get; private set; }
	}
}
