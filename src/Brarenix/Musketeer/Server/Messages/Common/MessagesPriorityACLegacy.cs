using System.Collections.Generic;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.Common
{
	/// <summary>
	/// The priority table of the controller protocols, on the engine's scale (see
	/// BaseClientMessage): manual operations 10, firmware 30, time 45, configuration downloads 50,
	/// polling of events and status 100. A command that the table does not name gets 50.
	/// </summary>
	public sealed class MessagesPriorityACLegacy : MessagesPriorityBase
	{
		private const short MANUAL = 10;
		private const short FIRMWARE = 30;
		private const short TIME = 45;
		private const short DOWNLOAD = 50;
		private const short POLLING = 100;

		// A dictionary rather than a switch, because several command names are aliases of one
		// command byte.
		private static readonly Dictionary<AC215Commands, short> dctPriorities = new Dictionary<AC215Commands, short>();

		static MessagesPriorityACLegacy()
		{
			foreach (AC215Commands cmd in new[] {
				AC215Commands.eOutputManualCommand, AC215Commands.eInputManualCommand, AC215Commands.eReaderManualCommand,
				AC215Commands.AC215_MSGctrl_Sounder, AC215Commands.eForgiveAntipassbackCommand, AC215Commands.AC215_MSGcmd_spacial_request,
				AC215Commands.cmdSetOutputOperations, AC215Commands.cmdSetInputOperations, AC215Commands.cmdSetReaderOperations,
				AC215Commands.cmdSetSounderOperations, AC215Commands.FORGIVE, AC215Commands.cmdSpecialRequests })
				dctPriorities[cmd] = MANUAL;

			foreach (AC215Commands cmd in new[] {
				AC215Commands.eRequestFirmwareCommand, AC215Commands.eDownloadDataBlockCommand, AC215Commands.cmdRequestFirmwareVersion,
				AC215Commands.cmdStartBootloaderProgram, AC215Commands.DOWNLOAD_FIRMWARE })
				dctPriorities[cmd] = FIRMWARE;

			foreach (AC215Commands cmd in new[] {
				AC215Commands.AC215_MSGcmd_set_time_date, AC215Commands.eRequestTimeAndDateCommand,
				AC215Commands.UPD_TIME, AC215Commands.cmdRequestDateTime })
				dctPriorities[cmd] = TIME;

			foreach (AC215Commands cmd in new[] {
				AC215Commands.eRequestEventsCommand, AC215Commands.eUsersStatusCommand,
				AC215Commands.REQUEST_STATUS, AC215Commands.cmdRequestUsers })
				dctPriorities[cmd] = POLLING;
		}

		public override short PriotityByCommand(AC215Commands command)
		{
			short priority;
			return dctPriorities.TryGetValue(command, out priority) ? priority : DOWNLOAD;
		}

		public override short LinkedMessagePriority(eLinkedMessages message)
		{
			switch (message)
			{
				case eLinkedMessages.eUpdateFirmwareMessage:
				case eLinkedMessages.ProgramAC825:
				case eLinkedMessages.ProgramAC825Extensions:
					return FIRMWARE;
				default:
					return DOWNLOAD;
			}
		}
	}
}
