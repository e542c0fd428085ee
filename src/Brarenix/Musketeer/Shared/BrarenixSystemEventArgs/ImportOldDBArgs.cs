using System;

namespace Brarenix.Musketeer.Shared.BrarenixSystemEventArgs
{
	/// <summary>
	/// The progress of an import of a database of the earlier AS-525 product: the part being
	/// imported and how much of the import is done.
	/// </summary>
	[Serializable]
	public class ImportOldDBArgs : EventArgs
	{
		public ImportOldDBArgs(string part, int percent)
		{
			Part = part;
			Percent = percent;
		}

		/// <summary>
		/// The table of the earlier database being imported.
		/// </summary>
		public string Part { get; private set; }

		/// <summary>
		/// How much of the import is done, 0 to 100.
		/// </summary>
		public int Percent { get; private set; }
	}
}
