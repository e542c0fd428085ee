using System;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Shared.BrarenixSystemEventArgs
{
	/// <summary>
	/// A full upload of a panel's events was started.
	/// </summary>
	[Serializable]
	public class FullUploadEventArgs : EventArgs
	{
		/// <summary>
		/// The panel whose events are uploaded.
		/// </summary>
		public BasePanelInfo Panel { get; private set; }

		/// <summary>
		/// Whether the upload has ended (a status report) rather than begun.
		/// </summary>
		public bool Finished { get; private set; }

		/// <summary>
		/// The date of the first event to upload, when the upload begins at a date.
		/// </summary>
		public DateTime FromDate { get; private set; }

		/// <summary>
		/// The number of the first event to upload, when the upload begins at an event; 0 for all.
		/// </summary>
		public int FromNum { get; private set; }

		public FullUploadEventArgs(BasePanelInfo panel, bool finished)
		{
			Panel = panel;
			Finished = finished;
		}

		public FullUploadEventArgs(BasePanelInfo panel, bool finished, DateTime from)
			: this(panel, finished)
		{
			FromDate = from;
		}

		public FullUploadEventArgs(BasePanelInfo panel, bool finished, int from)
			: this(panel, finished)
		{
			FromNum = from;
		}
	}
}
