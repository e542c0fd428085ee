using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// The communication configuration of an HLX panel: the numbers and codes it dials, its GPRS settings and its
	/// global communication settings, each downloaded as a block of its own.
	/// </summary>
	[Serializable]
	public class AbstractHlxCommunicationInfo : BaseEntityInfo
	{
		/// <summary>
		/// The number of central station phone numbers and account codes.
		/// </summary>
		public const int CENTRAL_STATIONS = 2;

		/// <summary>
		/// The number of private (follow-me) phone numbers.
		/// </summary>
		public const int PRIVATE_PHONES = 4;

		/// <summary>
		/// The central station phone numbers, up to 16 dial characters each (digits, '*', ',' and '#').
		/// </summary>
		public string[] tCentralStationPhones = { string.Empty, string.Empty };

		/// <summary>
		/// The account code reported to each central station, four hexadecimal digits.
		/// </summary>
		public string[] tAccountCodes = { string.Empty, string.Empty };

		/// <summary>
		/// The private phone numbers the panel calls itself, up to 16 dial characters each.
		/// </summary>
		public string[] tPrivatePhones = { string.Empty, string.Empty, string.Empty, string.Empty };

		public HlxGPRSSettingsInfo GPRSSettings = new HlxGPRSSettingsInfo();

		/// <summary>
		/// How many times a number is dialled before the panel gives up on it.
		/// </summary>
		public byte wDialAttempts;

		/// <summary>
		/// The rings before the panel answers a call from the management software.
		/// </summary>
		public byte wRingsToAnswer;

		/// <summary>
		/// The period of the test report in hours; 0 sends none.
		/// </summary>
		public byte wTestReportPeriod;

		/// <summary>
		/// True for pulse dialling, false for tone.
		/// </summary>
		public bool bPulseDialing;

		/// <summary>
		/// The reporting protocol used with the central stations, as the panel numbers its protocols.
		/// </summary>
		public byte wReportingProtocol;
	}
}
