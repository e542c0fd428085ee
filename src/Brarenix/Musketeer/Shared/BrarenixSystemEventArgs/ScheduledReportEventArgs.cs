using System;

namespace Brarenix.Musketeer.Shared.BrarenixSystemEventArgs
{
	/// <summary>
	/// A scheduled report is ready: the file it was written to.
	/// </summary>
	[Serializable]
	public class ScheduledReportEventArgs : EventArgs
	{
		public ScheduledReportEventArgs(string filePath)
		{
			FilePath = filePath;
		}

		public string FilePath { get; private set; }
	}
}
