using System;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Shared.BrarenixSystemEventArgs
{
	/// <summary>
	/// The panels' time and date are to be set.
	/// </summary>
	[Serializable]
	public class UpdateTimeDateEventArgs : EntityEventArgs
	{
		/// <param name="panels">The panels to set (entArr).</param>
		/// <param name="diffWithServer">How far the panels' time is to be from the server's.</param>
		public UpdateTimeDateEventArgs(BaseEntityInfo[] panels, TimeSpan diffWithServer) : base(panels)
		{
			DiffWithServer = diffWithServer;
		}

		public TimeSpan DiffWithServer { get; private set; }
	}
}
