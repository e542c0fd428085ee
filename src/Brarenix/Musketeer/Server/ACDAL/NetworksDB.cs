using System;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The networks of panels.
	/// </summary>
	public class NetworksDB : BaseDB<NetworksDB>
	{
		/// <summary>
		/// A search for panels on a network began.
		/// </summary>
		public event EventHandler<EntityEventArgs> StartedFindPanel;

		/// <summary>
		/// A search for panels on a network ended.
		/// </summary>
		public event EventHandler<EntityEventArgs> StoppedFindPanel;
	}
}
