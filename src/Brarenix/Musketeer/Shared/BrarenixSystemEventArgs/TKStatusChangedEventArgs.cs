/*
 * Reports a change in the TimeKeeper synchronisation status, with both the status left and the
 * status entered, so a handler can tell starting from stopping.
 */
using System;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Shared.BrarenixSystemEventArgs
{
	/// <summary>
	/// The TimeKeeper synchronisation changed its running status.
	/// </summary>
	[Serializable]
	public class TKStatusChangedEventArgs : EventArgs
	{
		public TKStatusChangedEventArgs(eTKStatus prevStatus, eTKStatus curStatus)
		{
			PrevStatus = prevStatus;
			CurStatus = curStatus;
		}

		public eTKStatus PrevStatus { get; private set; }

		public eTKStatus CurStatus { get; private set; }
	}
}
