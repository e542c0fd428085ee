using System;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Shared.BrarenixSystemEventArgs
{
	/// <summary>
	/// A biometric terminal took a snapshot; ent is the snapshot event as stored.
	/// </summary>
	[Serializable]
	public class TerminalSnapshotEventArgs : EntityEventArgs
	{
		public TerminalSnapshotEventArgs(EventPanelInfo eventPanel) : base(eventPanel)
		{
		}

		/// <summary>
		/// The client callback the event is meant for.
		/// </summary>
		public string MethodName { get; set; }
	}
}
