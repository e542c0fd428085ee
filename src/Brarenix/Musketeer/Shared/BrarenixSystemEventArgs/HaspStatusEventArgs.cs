using System;

namespace Brarenix.Musketeer.Shared.BrarenixSystemEventArgs
{
	/// <summary>
	/// The licence key (file) was found or lost.
	/// </summary>
	[Serializable]
	public class HaspStatusEventArgs : EventArgs
	{
		public HaspStatusEventArgs(bool haspExists)
		{
			HaspExists = haspExists;
		}

		public bool HaspExists { get; private set; }
	}
}
