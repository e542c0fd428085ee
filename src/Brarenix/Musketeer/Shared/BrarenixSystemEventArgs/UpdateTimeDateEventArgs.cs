using System;

namespace Brarenix.Musketeer.Shared.BrarenixSystemEventArgs
{
	/// <summary>
	/// The panels' time and date are to be set.
	/// </summary>
	[Serializable]
	public class UpdateTimeDateEventArgs : EventArgs
	{
	}
}
