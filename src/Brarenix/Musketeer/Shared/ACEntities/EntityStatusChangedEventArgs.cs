using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// An entity's state changed; the entity (the sender) holds the new one.
	/// </summary>
	public class EntityStatusChangedEventArgs : EventArgs
	{
		public EntityStatusChangedEventArgs(byte prev)
		{
			PrevStatus = prev;
		}

		/// <summary>
		/// The state before the change.
		/// </summary>
		public byte PrevStatus { get; private set; }
	}
}
