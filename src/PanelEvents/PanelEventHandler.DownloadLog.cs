/*
 * Turns an outgoing panel protocol message into download log rows in the server database, and
 * works out which of two camera options a panel event's reader asks for. LogDownloadMessage picks
 * the row text from the message command. It builds that text once from localized strings and once
 * from English strings looked up by name. It passes both, with the success flag and the panel's
 * description and ID, to ServerDatabase.Instance.InsertMessageDownload. ResolveCameraOptions only
 * writes through its two ref flags, so the caller owns their starting values, and in both methods
 * a CryptoHelper.IsEnabled check gates the work and exceptions go to RILCommonDebug.ErrorLog
 * instead of the caller.
 */
using System;
using System.ComponentModel.Design;
using System.Linq;
using System.Windows.Forms;
using AckMessages;
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Server.Extensions;
using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Shared;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.SharedResources.Resources;
using Resources;

namespace PanelEvents
{
	internal sealed partial class PanelEventHandler
	{
		/// <summary>
		/// Static, so it reads no instance state; the panel supplies only BaseInfo.tDesc and
		/// BaseInfo.ID for each row. The success argument is stored as given, so a sent and a
		/// failed download of the same command get the same text.
		/// </summary>
		private static void LogDownloadMessage(IPanel panel, BaseAcProtocolMessage message, bool success)
		{
			// When IsEnabled(756) returns true the method writes nothing at all.
			if (CryptoHelper.IsEnabled(756))
			{
				return;
			}
			try
			{
				// Commands with no case here leave the switch without writing any row.
				switch (message.Command)
				{
				// Reads only the first entry of Infos; an empty list throws here, the catch logs
				// it, and no row is written. The time zone and reader configuration cases below
				// behave the same way.
				case AC215Commands.UploadPanelEventFilter:
					ServerDatabase.Instance.InsertMessageDownload(success, Strings.strDownload + CryptoHelper.LookupString(3388) + Strings.strDoor + CryptoHelper.LookupString(3388) + message.Infos[0].tDesc, Strings.GetEngByName(CryptoHelper.LookupString(77952)) + CryptoHelper.LookupString(3388) + Strings.GetEngByName(CryptoHelper.LookupString(77978)) + CryptoHelper.LookupString(3388) + message.Infos[0].tDesc, panel.BaseInfo.tDesc, panel.BaseInfo.ID);
					break;
				// Both user data commands write one row per entry in Infos, each naming that
				// entry's tDesc, so a message carrying three cards writes three rows and an empty
				// list writes none.
				case AC215Commands.UploadUserData:
				case AC215Commands.UploadUserDataWiegand:
				{
					foreach (BaseEntityInfo info in message.Infos)
					{
						ServerDatabase.Instance.InsertMessageDownload(success, Strings.strDownload + CryptoHelper.LookupString(3388) + Strings.strCard + CryptoHelper.LookupString(3388) + info.tDesc, Strings.GetEngByName(CryptoHelper.LookupString(77952)) + CryptoHelper.LookupString(3388) + Strings.GetEngByName(CryptoHelper.LookupString(77182)) + CryptoHelper.LookupString(3388) + info.tDesc, panel.BaseInfo.tDesc, panel.BaseInfo.ID);
					}
					break;
				}
				case AC215Commands.inputsConfiguration:
					ServerDatabase.Instance.InsertMessageDownload(success, Strings.strDownload + CryptoHelper.LookupString(3388) + Strings.strInputs, Strings.GetEngByName(CryptoHelper.LookupString(77952)) + CryptoHelper.LookupString(3388) + Strings.GetEngByName(CryptoHelper.LookupString(77996)), panel.BaseInfo.tDesc, panel.BaseInfo.ID);
					break;
				case AC215Commands.OutputGroups:
					ServerDatabase.Instance.InsertMessageDownload(success, Strings.strDownload + CryptoHelper.LookupString(3388) + Strings.strOutputGroups, Strings.GetEngByName(CryptoHelper.LookupString(77952)) + CryptoHelper.LookupString(3388) + Strings.GetEngByName(CryptoHelper.LookupString(78018)), panel.BaseInfo.tDesc, panel.BaseInfo.ID);
					break;
				case AC215Commands.LinksConfigurationSource:
					ServerDatabase.Instance.InsertMessageDownload(success, Strings.strDownload + CryptoHelper.LookupString(3388) + Strings.strLinks, Strings.GetEngByName(CryptoHelper.LookupString(77952)) + CryptoHelper.LookupString(3388) + Strings.GetEngByName(CryptoHelper.LookupString(78052)), panel.BaseInfo.tDesc, panel.BaseInfo.ID);
					break;
				// Unlike the card cases above, an empty Infos list is not silent here: it is
				// recorded as a single user deletion row, and the break leaves the switch before
				// the per-user loop runs.
				case AC215Commands.UploadUserData2:
				case AC215Commands.UploadUserDataWiegand2:
					if (!message.Infos.Any())
					{
						ServerDatabase.Instance.InsertMessageDownload(success, Strings.strDownload + CryptoHelper.LookupString(3388) + Strings.strDeleteUser, Strings.GetEngByName(CryptoHelper.LookupString(77952)) + CryptoHelper.LookupString(54630) + Strings.GetEngByName(CryptoHelper.LookupString(78072)), panel.BaseInfo.tDesc, panel.BaseInfo.ID);
						break;
					}
					// Otherwise one row per user, each naming that user's tDesc, as with the card
					// commands.
					foreach (BaseEntityInfo info2 in message.Infos)
					{
						ServerDatabase.Instance.InsertMessageDownload(success, Strings.strDownload + CryptoHelper.LookupString(3388) + Strings.strUser + CryptoHelper.LookupString(3388) + info2.tDesc, Strings.GetEngByName(CryptoHelper.LookupString(77952)) + CryptoHelper.LookupString(3388) + Strings.GetEngByName(CryptoHelper.LookupString(78102)) + CryptoHelper.LookupString(3388) + info2.tDesc, panel.BaseInfo.tDesc, panel.BaseInfo.ID);
					}
					break;
				case AC215Commands.Precutions:
					// Writes panel plus password text on both sides; the English side reuses the
					// panel string lookup that RestorePanelDriver uses on its own.
					ServerDatabase.Instance.InsertMessageDownload(success, Strings.strDownload + CryptoHelper.LookupString(3388) + Strings.strPanel + CryptoHelper.LookupString(3388) + Strings.strPassword, Strings.GetEngByName(CryptoHelper.LookupString(77952)) + CryptoHelper.LookupString(3388) + Strings.GetEngByName(CryptoHelper.LookupString(14556)) + CryptoHelper.LookupString(3388) + Strings.GetEngByName(CryptoHelper.LookupString(78120)), panel.BaseInfo.tDesc, panel.BaseInfo.ID);
					break;
				case AC215Commands.ConfigurationSource:
					ServerDatabase.Instance.InsertMessageDownload(success, Strings.strDownload + CryptoHelper.LookupString(3388) + Strings.strPanelEventFilter, Strings.GetEngByName(CryptoHelper.LookupString(77952)) + CryptoHelper.LookupString(3388) + Strings.GetEngByName(CryptoHelper.LookupString(78146)), panel.BaseInfo.tDesc, panel.BaseInfo.ID);
					break;
				case AC215Commands.AntiPBManualForgive:
					ServerDatabase.Instance.InsertMessageDownload(success, Strings.strDownload + CryptoHelper.LookupString(3388) + Strings.strAntipassbackForgiveManually, Strings.GetEngByName(CryptoHelper.LookupString(77952)) + CryptoHelper.LookupString(3388) + Strings.GetEngByName(CryptoHelper.LookupString(62014)), panel.BaseInfo.tDesc, panel.BaseInfo.ID);
					break;
				case AC215Commands.HolidayConfiguration:
					ServerDatabase.Instance.InsertMessageDownload(success, Strings.strDownload + CryptoHelper.LookupString(3388) + Strings.strHolidays, Strings.GetEngByName(CryptoHelper.LookupString(77952)) + CryptoHelper.LookupString(3388) + Strings.GetEngByName(CryptoHelper.LookupString(78188)), panel.BaseInfo.tDesc, panel.BaseInfo.ID);
					break;
				case AC215Commands.ReaderModeManuallyPanel:
					ServerDatabase.Instance.InsertMessageDownload(success, Strings.strDownload + CryptoHelper.LookupString(3388) + Strings.strReaderManual, Strings.GetEngByName(CryptoHelper.LookupString(77952)) + CryptoHelper.LookupString(3388) + Strings.GetEngByName(CryptoHelper.LookupString(78214)), panel.BaseInfo.tDesc, panel.BaseInfo.ID);
					break;
				case AC215Commands.InputGroups:
					ServerDatabase.Instance.InsertMessageDownload(success, Strings.strDownload + CryptoHelper.LookupString(3388) + Strings.strInputGroups, Strings.GetEngByName(CryptoHelper.LookupString(77952)) + CryptoHelper.LookupString(3388) + Strings.GetEngByName(CryptoHelper.LookupString(78248)), panel.BaseInfo.tDesc, panel.BaseInfo.ID);
					break;
				case AC215Commands.InputPanelManually:
					ServerDatabase.Instance.InsertMessageDownload(success, Strings.strDownload + CryptoHelper.LookupString(3388) + Strings.strInputManual, Strings.GetEngByName(CryptoHelper.LookupString(77952)) + CryptoHelper.LookupString(3388) + Strings.GetEngByName(CryptoHelper.LookupString(78280)), panel.BaseInfo.tDesc, panel.BaseInfo.ID);
					break;
				case AC215Commands.SounderPanelManually:
					ServerDatabase.Instance.InsertMessageDownload(success, Strings.strDownload + CryptoHelper.LookupString(3388) + Strings.strSounderManual, Strings.GetEngByName(CryptoHelper.LookupString(77952)) + CryptoHelper.LookupString(3388) + Strings.GetEngByName(CryptoHelper.LookupString(78312)), panel.BaseInfo.tDesc, panel.BaseInfo.ID);
					break;
				// Matches the command value cast from ConditionalCommandCode. A row is written
				// only when the message is a GatedMessage reporting a panel reset, and that row
				// carries no download prefix; any other message with this command writes nothing.
				case (AC215Commands)ConditionalCommandCode:
					if (message is GatedMessage && ((GatedMessage)message).IsPanelReset())
					{
						ServerDatabase.Instance.InsertMessageDownload(success, Strings.strResetPanelManual, Strings.GetEngByName(CryptoHelper.LookupString(78348)), panel.BaseInfo.tDesc, panel.BaseInfo.ID);
					}
					break;
				case AC215Commands.timeZonesConfiguration:
					ServerDatabase.Instance.InsertMessageDownload(success, Strings.strDownload + CryptoHelper.LookupString(3388) + Strings.strTimeZone + CryptoHelper.LookupString(3388) + message.Infos[0].tDesc, Strings.GetEngByName(CryptoHelper.LookupString(77952)) + CryptoHelper.LookupString(3388) + Strings.GetEngByName(CryptoHelper.LookupString(78390)) + CryptoHelper.LookupString(3388) + message.Infos[0].tDesc, panel.BaseInfo.tDesc, panel.BaseInfo.ID);
					break;
				case AC215Commands.RestorePanelDriver:
					ServerDatabase.Instance.InsertMessageDownload(success, Strings.strDownload + CryptoHelper.LookupString(3388) + Strings.strPanel, Strings.GetEngByName(CryptoHelper.LookupString(77952)) + CryptoHelper.LookupString(3388) + Strings.GetEngByName(CryptoHelper.LookupString(14556)), panel.BaseInfo.tDesc, panel.BaseInfo.ID);
					break;
				case AC215Commands.readersConfiguration:
					ServerDatabase.Instance.InsertMessageDownload(success, Strings.strDownload + CryptoHelper.LookupString(3388) + Strings.strReader + CryptoHelper.LookupString(3388) + message.Infos[0].tDesc, Strings.GetEngByName(CryptoHelper.LookupString(77952)) + CryptoHelper.LookupString(3388) + Strings.GetEngByName(CryptoHelper.LookupString(78416)) + CryptoHelper.LookupString(3388) + message.Infos[0].tDesc, panel.BaseInfo.tDesc, panel.BaseInfo.ID);
					break;
				case AC215Commands.GlobalAPConfiguration:
					ServerDatabase.Instance.InsertMessageDownload(success, Strings.strDownload + CryptoHelper.LookupString(3388) + Strings.strGlobalAntipassback, Strings.GetEngByName(CryptoHelper.LookupString(77952)) + CryptoHelper.LookupString(3388) + Strings.GetEngByName(CryptoHelper.LookupString(78438)), panel.BaseInfo.tDesc, panel.BaseInfo.ID);
					break;
				}
			}
			catch (Exception ex)
			{
				// Errors from building the text or from the database insert stop here, so a failed
				// log row never reaches the code that sent the message. Rows already written by a
				// loop before the failure remain in the database.
				RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(78486), CryptoHelper.LookupString(75318), 1907);
			}
		}

		/// <summary>
		/// Sets cameraOptionOne when the reader's iCameraOption is 1 and cameraOptionTwo when it is
		/// 2. It never sets either flag to false, so a flag that is true on entry stays true, and
		/// results build up if the caller passes the same variables for several events.
		/// </summary>
		private void ResolveCameraOptions(EventPanelInfo eventInfo, ref bool cameraOptionOne, ref bool cameraOptionTwo)
		{
			// The guard is the reverse of the one in LogDownloadMessage: here the work runs only
			// when IsEnabled(760) returns false.
			if (!CryptoHelper.IsEnabled(760))
			{
				try
				{
					// All three conditions must hold: a reader is attached, its iCamera is not 0,
					// and bCameraGranted is set. A null ReaderInfo is caught by the first test, so
					// the flags stay as passed.
					if (eventInfo.ReaderInfo != null && eventInfo.ReaderInfo.iCamera != 0 && eventInfo.ReaderInfo.bCameraGranted)
					{
						// Any option value other than 1 or 2, such as 0 or 3, leaves both flags
						// unchanged.
						switch (eventInfo.ReaderInfo.iCameraOption)
						{
						case 1:
							cameraOptionOne = true;
							break;
						case 2:
							cameraOptionTwo = true;
							break;
						}
					}
				}
				catch (Exception ex)
				{
					// Exceptions are logged and swallowed, so the caller continues with whatever
					// flag values were set before the failure.
					RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(78512), CryptoHelper.LookupString(75318), 1931);
				}
			}
		}
	}
}
