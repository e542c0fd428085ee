using System;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// A command for one Dahua camera (motion detection or recording on and off), as
	/// DaCameraDB.DahuaCommand carries it to the engine.
	/// </summary>
	public class DahuaCommandEventArgs : EventArgs
	{
		public DahuaCommandEventArgs(DahuaCameraInfo info, eDahuaCommand command, TimeSpan recordingDuration)
		{
			Info = info;
			Command = command;
			RecordingDuration = recordingDuration;
		}

		/// <summary>The camera, with the settings that come with the command.</summary>
		public DahuaCameraInfo Info { get; }

		public eDahuaCommand Command { get; }

		/// <summary>How long a START_RECORDING records.</summary>
		public TimeSpan RecordingDuration { get; }
	}
}
