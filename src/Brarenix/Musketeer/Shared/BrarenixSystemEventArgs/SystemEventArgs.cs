using System;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Shared.BrarenixSystemEventArgs
{
	/// <summary>
	/// A system event: a system message written, or another event of the server as a whole.
	/// </summary>
	[Serializable]
	public class SystemEventArgs : EventArgs
	{
		/// <summary>
		/// The entity the event concerns (the message written).
		/// </summary>
		public BaseEntityInfo ent;

		/// <summary>
		/// The id the event concerns.
		/// </summary>
		public int id;

		public SystemEventArgs(BaseEntityInfo ent, int id)
		{
			this.ent = ent;
			this.id = id;
		}

		/// <summary>
		/// The message written (ent), or null when the event is of another kind.
		/// </summary>
		public MessageInfo Message { get { return ent as MessageInfo; } }

		/// <summary>
		/// When the message was written.
		/// </summary>
		public DateTime Date { get { return Message != null ? Message.dtDate : DateTime.MinValue; } }
	}
}
