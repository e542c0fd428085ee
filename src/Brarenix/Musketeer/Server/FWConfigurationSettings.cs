using System.Linq;

namespace Brarenix.Musketeer.Server
{
	/// <summary>
	/// Which firmware and bootloader versions the panels may report. A version is the text a panel
	/// sends in its firmware answer: it is usable when it is printable text that carries a version
	/// number. The oldest AC-215 bootloader sends no text at all.
	/// </summary>
	internal static class FWConfigurationSettings
	{
		/// <summary>
		/// The bootloader version recorded for a panel whose bootloader sends no text.
		/// </summary>
		internal const string BootloaderAC215OLD = "OLD";

		/// <summary>
		/// Whether the bootloader field of a firmware answer is that of the oldest AC-215
		/// bootloader: no text, every byte 0x00 or every byte 0xFF.
		/// </summary>
		internal static bool BootloaderValidationAC215OLD(byte[] field)
		{
			return field != null && field.Length > 0 && (field.All(b => b == 0x00) || field.All(b => b == 0xFF));
		}

		/// <summary>
		/// Whether an AC-215 bootloader version is usable.
		/// </summary>
		internal static bool BootloadersValidationACLegacy(string version)
		{
			return IsVersionText(version);
		}

		/// <summary>
		/// Whether an AC-215 firmware version is usable.
		/// </summary>
		internal static bool FirmwaresValidationACLegacy(string version)
		{
			return IsVersionText(version);
		}

		private static bool IsVersionText(string version)
		{
			return !string.IsNullOrEmpty(version) && version.All(c => c >= 0x20 && c < 0x7F) && version.Any(char.IsDigit);
		}
	}
}
