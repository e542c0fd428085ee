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

		/// <summary>
		/// The first AC-825 firmware whose firmware answer carries the processor type (payload offset
		/// 32) and the SD card state (payload offset 132); Ac825Network reads the number as
		/// "ac825v20_945" gives 20945.
		/// </summary>
		internal const int FirstAC825FirmwareWithSDCardStatus = 20945;

		/// <summary>
		/// Whether an AC-825 bootloader version is usable.
		/// </summary>
		internal static bool BootloadersValidationAC825(string version)
		{
			return IsVersionText(version);
		}

		/// <summary>
		/// Whether an AC-825 firmware version is usable.
		/// </summary>
		internal static bool FirmwaresValidationAC825(string version)
		{
			return IsVersionText(version);
		}

		/// <summary>
		/// Whether the firmware version of an AC-805 extension is usable.
		/// </summary>
		internal static bool FirmwaresValidationAC805(string version)
		{
			return IsVersionText(version);
		}

		/// <summary>
		/// Whether an AC-825 panel with this firmware reports its SD card state.
		/// </summary>
		internal static bool SDCardStatusFWValidationAC825(string version)
		{
			int number;
			return IsVersionText(version) && int.TryParse(version.Replace("ac825v", "").Replace("_", ""), out number) && number >= FirstAC825FirmwareWithSDCardStatus;
		}

		private static bool IsVersionText(string version)
		{
			return !string.IsNullOrEmpty(version) && version.All(c => c >= 0x20 && c < 0x7F) && version.Any(char.IsDigit);
		}
	}
}
