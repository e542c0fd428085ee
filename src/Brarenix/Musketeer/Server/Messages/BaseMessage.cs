using System;

namespace Brarenix.Musketeer.Server.Messages
{
	/// <summary>
	/// Base of every queued message: the engine's client, network, video and database messages
	/// and the protocol frames sent to panels. Queues order by Priority, lowest first.
	/// </summary>
	public abstract class BaseMessage
	{
		/// <summary>
		/// Lower values are handled first.
		/// </summary>
		public short Priority { get; set; }

		/// <summary>
		/// Set for messages the engine handles as soon as they arrive.
		/// </summary>
		public bool Immediately { get; protected set; }

		/// <summary>
		/// Set for messages of which the queue keeps only one of a kind.
		/// </summary>
		public bool IsUnique { get; protected set; }

		/// <summary>
		/// When the message was made; with ExpirationTime it tells when an expirable message is
		/// dropped unsent.
		/// </summary>
		public DateTime Created { get; private set; }

		public TimeSpan ExpirationTime { get; set; }

		public bool CanBeExpirated { get; set; }

		protected BaseMessage()
		{
			Created = DateTime.Now;
		}
	}
}
