using System;

namespace Brarenix.Musketeer.Shared.BrarenixSystemEventArgs
{
	/// <summary>
	/// A firmware upgrade of an HLX panel was asked for.
	/// </summary>
	[Serializable]
	public class HlxFirmwareUpgradeEventArgs : EventArgs
	{
		public HlxFirmwareUpgradeEventArgs(int id, string firmwareFile, byte blockLength)
		{
			Id = id;
			FirmwareFile = firmwareFile;
			BlockLength = blockLength;
		}

		/// <summary>
		/// The HLX panel to upgrade.
		/// </summary>
		public int Id { get; private set; }

		/// <summary>
		/// The firmware file to send it.
		/// </summary>
		public string FirmwareFile { get; private set; }

		/// <summary>
		/// The length of each block of the file sent.
		/// </summary>
		public byte BlockLength { get; private set; }
	}
}
