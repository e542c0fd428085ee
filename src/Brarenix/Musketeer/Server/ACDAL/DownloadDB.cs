using System;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The download rows: what is still to be sent to each panel.
	/// </summary>
	public class DownloadDB : BaseDB<DownloadDB>
	{
		/// <summary>
		/// A download row was written.
		/// </summary>
		public event EventHandler<EntityEventArgs> DownloadInserted;
	}
}
