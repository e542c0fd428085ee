/*
 * Starts the server's data layer in stages and reports each outcome through OnServerStatusChanged
 * and, on most failures, OnWatchdogMessage. InitDB may first copy settings from a registry key
 * into the settings store. It then waits for the server interface and checks SQL rights. Next it
 * loads run information from the configured database, or restores the database from a fallback
 * connection and retries. After the license and a final rights check, it applies the run settings
 * and subscribes to data-layer events. Started becomes true only at the end of the full path; the
 * failure paths shown set it false and return.
 */
using ConfigCache;
using Microsoft.Win32;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;
using System;
using System.ComponentModel;
using System.Data;
using System.Threading;
using Resources;

namespace Brarenix.Musketeer.Server
{
	#region Class ServerDatabase
    /// <summary>
    /// Data Access Layer implemented in SQL server and Ado.net
    /// </summary>
	public sealed partial class ServerDatabase :
        #region Interface List
        Brarenix.Musketeer.Server.ACDAL.IServerDB, IAccessGrp, IGeneralCComm, IACComm, ICards, IDepartment,
        IDoors, IHasAlarm, IEmployees, IEvent, IHoliday, IMessage, INetworks, IPanels, IReaders,
        ITimeZone, IOperator, IAccReaderTZ, IProtocol,
        IAreaReader, IAccessArea, IStatusMap, ISiteCode,
        //package of IO
        IInput, IOutput, IInputGroup, IOutputGroup, IInputPanel, IOutputPanel, ILinksPanel, ILinkAlarmPC,
        // Digital anti pass-back
        IAntipReader, IGlobalAp,
        ISlot, IDownload, IEmployeeUserField,
        IBackup, IRun, IColor, IUserField, IUserFieldList, ICompanyDetails, IPanelFilter, IAlarm, IViTraxServer,ICameraViTrax, 
        ICameraOptions, ICameraSnapshots, IReaderAccess, IDoorWarning, INetworksDaylight, IEventFilter,
        IHlxPanel, IHlxAutomationSettings, IHlxMessage, IHlxZone, IHlxEnrollment, IHlxDelays,
        IHlxAutoArming, IHlxSirens, IHlxGeneralSecurity, IHlxExtendedOption, IHlxCommunication, IHlxGprs,
        IHlxPrivateReporting, IHlxCentralStation, IHlxMiscellaneous, IHlxProtocol, IHlxSecurity, IHlxEvent, IHLXACLink,
        IHLXACLinkVideoPopup, IHLXDoorRemoteActivation, IHLXReaderRemoteActivation, IUserGroupCarParking, IExtraAction, ITASchedule, 
        ITAPayment, ITABreak, ITATimegroup, ITAReaders, ITAReport, ITAPreview, ITAEvents, ITADetails, IReaderRuleData, 
        IReaderFormat, IReaderFormatRules, IUserCardAndCardGroup, ICardAutomations, ICardClubDesign, IUserStatus, IHikVisionServer, 
        IHikVisionCamera, IInterlink, ICardDesignField, ITimeKeeper, Brarenix.Musketeer.Shared.ACCSInterface.ISite , ILprServer, IVehicle, IVehicleManufactor, IVehicleType,IVehicleAccessGroup, IVehicleAccessGrpCameraTZ, ILPROutput
		#endregion
	{
        // Each failure returns early instead of throwing. Some failure paths set AutoRestartTime
        // to five minutes ahead, and others leave it at its reset value. Callers can read Started,
        // AutoRestartTime and the status events to see how far startup got. Each call adds this
        // instance's handlers again with +=, so running it twice subscribes every handler twice.
        internal void InitDB()
        {
            // When this check is true the method returns before any reset, so Started,
            // AutoRestartTime and the status stay as they were.
            if (CryptoHelper.IsEnabled(0xfc))
                return;
			try
			{
                // Ticks zero, which is DateTime.MinValue, clears any restart time from an earlier
                // attempt; only the failure paths below that set it again leave a real time.
                AutoRestartTime = new DateTime(0);

                // Subscribed before any check runs, so watchdog messages raised by BackupDB during
                // the rest of startup reach this instance.
                ACDAL.BaseDB<BackupDB>.Instance.WatchdogMessage += new EventHandler<WatchdogMessageEventArgs>(OnWatchdogMessage);

                OnServerStatusChanged(eServerStatus.ConnectingSqlServer, eWathcdogMessageType.Undefined);

                // The stored value is compared with the same looked-up value used as the default,
                // so a missing key also counts as a match and leads to the registry copy.
                bool bFromLocalSqlConncetion = ConfigCache.SettingsStore.GetValueOrDefault(CryptoHelper.LookupString(0x43f2), CryptoHelper.LookupString(0xe4)) == CryptoHelper.LookupString(0xe4);
                if (bFromLocalSqlConncetion)
				{
                    // OpenSubKey returns null when the key is absent; that case only rewrites the
                    // flag below.
                    RegistryKey oHKLM = Registry.LocalMachine.OpenSubKey(CryptoHelper.LookupString(0x4406));
					if (oHKLM != null)
					{
						try
						{
                            RILCommonDebug.DBG(CryptoHelper.LookupString(0x43f2), false, CryptoHelper.LookupString(0x4456), CryptoHelper.LookupString(0x4212), 0x114);

							
							// Every value name under the key is copied as a string into the
							// settings store, overwriting any entry with the same name.
							string[] myKeys = oHKLM.GetValueNames();
							foreach (string theKey in myKeys)
							{
                                ConfigCache.SettingsStore.SetValue(theKey, oHKLM.GetValue(theKey).ToString());
							}
							// Connection strings are rebuilt after the copy, so they reflect the
							// imported values before anything connects.
							RenewConnectionStrings();
                            // The flag is written with a second looked-up value, the one the
                            // disk-space flag uses as its default, and saved to the file only
                            // after the copy and rebuild succeed.
                            ConfigCache.SettingsStore.SetValue(CryptoHelper.LookupString(0x43f2), CryptoHelper.LookupString(0xde));
                            ConfigCache.SettingsStore.SaveFile();


						}
						catch (Exception ex)
						{
                            RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(0x4456), CryptoHelper.LookupString(0x4212), 0x11f);
                            // On any error during the copy, the store is reloaded, which drops the
                            // partly applied values. The flag is not rewritten, so the next start
                            // tries the copy again.
                            ConfigCache.SettingsStore.Reload();
						}
					}
					else
					{
                        // With no registry key there is nothing to import; the flag is still
                        // rewritten and saved.
                        ConfigCache.SettingsStore.SetValue(CryptoHelper.LookupString(0x43f2), CryptoHelper.LookupString(0xde));
                        ConfigCache.SettingsStore.SaveFile();
					}
				}

                // The two skip flags have opposite defaults: a missing date-time key reads as set
                // and a missing disk-space key reads as not set. Either one allows the restore
                // path below.
                bool bSkipDateTimeCheck = ConfigCache.SettingsStore.GetValueOrDefault(CryptoHelper.LookupString(0x4466), CryptoHelper.LookupString(0xe4)) == CryptoHelper.LookupString(0xe4);
                bool bSkipDiskSpaceCheck = ConfigCache.SettingsStore.GetValueOrDefault(CryptoHelper.LookupString(0x447a), CryptoHelper.LookupString(0xde)) == CryptoHelper.LookupString(0xe4);

                RunInfo oRunInfo = null;
                bool bServerInterfaceSkipped = false;
                bufferEventNumbers = IsConfigFlagEnabled();

                // This loop polls up to ServerStartRetries times with RetryDelay between polls.
                // For example, with 3 retries there are 3 checks and 2 sleeps. With zero retries
                // the loop never runs, and startup fails below.
                for (int i = 0; i < ServerStartRetries; i++)
				{
					if (i != 0)
                        Thread.Sleep(RetryDelay);

                    // Despite its name, bServerInterfaceSkipped turns true only when the server
                    // interface reports it is started.
                    if (ACDAL.BaseDB<BackupDB>.Instance.IsServerStarted())
					{
                        bServerInterfaceSkipped = true;
						break;
					}

                    SqlRightsInfo rightsInfo = ACDAL.BaseDB<BackupDB>.Instance.GetSqlRights();
                    // A login that can connect but cannot view server state fails at once with a
                    // rights error. Retrying would not change its rights, so this exit does not
                    // schedule an auto-restart.
                    if (rightsInfo.CanConnect && (!rightsInfo.CanViewServerState))
                    {
                        RILCommonDebug.DBG(CryptoHelper.LookupString(0x449c), false, CryptoHelper.LookupString(0x4456), CryptoHelper.LookupString(0x4212), 0x13d);
                        RILCommonDebug.ErrorLog(new Exception(CryptoHelper.LookupString(0x44de)), true, CryptoHelper.LookupString(0x4456), CryptoHelper.LookupString(0x4212), 0x13e);

                        Started = false;
                        OnServerStatusChanged(eServerStatus.RightsError, eWathcdogMessageType.Critical_LackOfRights);
                        OnWatchdogMessage(this, new WatchdogMessageEventArgs(eWathcdogMessageType.Critical_LackOfRights));
                        return;
                    }
                }

                // Reached when every poll found the server not started; an auto-restart is
                // scheduled five minutes ahead.
                if (!bServerInterfaceSkipped)
                {
                    RILCommonDebug.DBG(CryptoHelper.LookupString(0x4540), false, CryptoHelper.LookupString(0x4456), CryptoHelper.LookupString(0x4212), 0x147);
                    RILCommonDebug.ErrorLog(new Exception(CryptoHelper.LookupString(0x457a)), true, CryptoHelper.LookupString(0x4456), CryptoHelper.LookupString(0x4212), 0x148);
                    AutoRestartTime = DateTime.Now + FiveMinuteInterval;

                    Started = false;
                    OnServerStatusChanged(eServerStatus.ServerError, eWathcdogMessageType.Critical_ServerInterfaceIsNotRunning);
                    OnWatchdogMessage(this, new WatchdogMessageEventArgs(eWathcdogMessageType.Critical_ServerInterfaceIsNotRunning));
                    return;
                }

                // There are at most three attempts to read run information, with a sleep before
                // the second and third. An exception is logged and the next attempt follows.
                for (int i = 0; i < 3; i++)
				{
					try
					{
						if (i > 0)
                            Thread.Sleep(RetryDelay);

                        // Run information is read only when the database named by the configured
                        // connection value exists; otherwise the attempt just logs and the loop
                        // continues.
                        if (ACDAL.BaseDB<BackupDB>.Instance.IsDbExists(ReadConfiguredConnectionValue()))
                        {
                            RILCommonDebug.DBG(CryptoHelper.LookupString(0x45d4) + ReadConfiguredConnectionValue() + CryptoHelper.LookupString(0x45de), false, CryptoHelper.LookupString(0x4456), CryptoHelper.LookupString(0x4212), 0x159);
                            oRunInfo = GetRunWithoutDBChecking();
                        }
                        else {
                            RILCommonDebug.DBG(CryptoHelper.LookupString(0x45f0) + ReadConfiguredConnectionValue() + CryptoHelper.LookupString(0x45de), false, CryptoHelper.LookupString(0x4456), CryptoHelper.LookupString(0x4212), 0x15e);
                        }
						// A set date-time skip flag ends the loop after the first attempt even
						// when no run information was read, which sends startup to the restore
						// path.
						if (oRunInfo != null || bSkipDateTimeCheck) break;

					}
					catch (Exception ex)
					{
                        RILCommonDebug.DBG(CryptoHelper.LookupString(0x4602), false, CryptoHelper.LookupString(0x4456), CryptoHelper.LookupString(0x4212), 0x167);
                        RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(0x4456), CryptoHelper.LookupString(0x4212), 0x168);
					}
				}
				// No run information means either a restore is tried or startup fails with an
				// auto-restart. A restore is tried only when a skip flag is set and CheckDBVersion
				// returns true.
				if (oRunInfo == null)
				{
                    RILCommonDebug.DBG(CryptoHelper.LookupString(0x4628), false, CryptoHelper.LookupString(0x4456), CryptoHelper.LookupString(0x4212), 0x16d);
                    if (bSkipDateTimeCheck || bSkipDiskSpaceCheck)
                    {
                        RILCommonDebug.DBG(CryptoHelper.LookupString(0x4646) + bSkipDateTimeCheck + CryptoHelper.LookupString(0x465c) + bSkipDiskSpaceCheck, false, CryptoHelper.LookupString(0x4456), CryptoHelper.LookupString(0x4212), 0x170);
                        if (ACDAL.BaseDB<BackupDB>.Instance.CheckDBVersion())
                        {
                            SqlRightsInfo rightsInfo = ACDAL.BaseDB<BackupDB>.Instance.GetSqlRights();
                            // Restoring needs restore rights; without them this exits with a
                            // rights error and no auto-restart.
                            if (!rightsInfo.CanDoRestore)
                            {
                                RILCommonDebug.DBG(CryptoHelper.LookupString(0x4680), false, CryptoHelper.LookupString(0x4456), CryptoHelper.LookupString(0x4212), 0x176);
                                RILCommonDebug.ErrorLog(new Exception(CryptoHelper.LookupString(0x46c2)), true, CryptoHelper.LookupString(0x4456), CryptoHelper.LookupString(0x4212), 0x177);

                                Started = false;
                                OnServerStatusChanged(eServerStatus.RightsError, eWathcdogMessageType.Critical_DbStructureIsOld_missin_rights);
                                OnWatchdogMessage(this, new WatchdogMessageEventArgs(eWathcdogMessageType.Critical_DbStructureIsOld_missin_rights));

                                return;
                            }

                            RILCommonDebug.DBG(CryptoHelper.LookupString(0x4724), false, CryptoHelper.LookupString(0x4456), CryptoHelper.LookupString(0x4212), 0x17d);

                            // Observers see the Restoring status before the restore call, which
                            // blocks until it returns.
                            OnServerStatusChanged(eServerStatus.Restoring, eWathcdogMessageType.Undefined);
                            // The restore takes the fallback connection string and the configured
                            // connection value; on success the run information is read once more.
                            if (ACDAL.BaseDB<BackupDB>.Instance.DoRestoreNow(GetFallbackConnectionString(), ReadConfiguredConnectionValue()))
                            {
                                oRunInfo = GetRunWithoutDBChecking();
                                if (oRunInfo == null)
                                {
                                    RILCommonDebug.DBG(CryptoHelper.LookupString(0x4746), false, CryptoHelper.LookupString(0x4456), CryptoHelper.LookupString(0x4212), 0x184);
                                    RILCommonDebug.ErrorLog(new Exception(CryptoHelper.LookupString(0x4776)), true, CryptoHelper.LookupString(0x4456), CryptoHelper.LookupString(0x4212), 0x185);

                                    Started = false;
                                    // The restore failures below only raise a status change with
                                    // message type None, without a separate watchdog message or an
                                    // auto-restart.
                                    OnServerStatusChanged(eServerStatus.RightsError, eWathcdogMessageType.None);
                                    return;
                                }
                                // After a successful restore and read, the date-time skip flag is
                                // written with the same value the disk-space default uses and
                                // saved, so the next start does not take this branch because of
                                // that flag.
                                ConfigCache.SettingsStore.SetValue(CryptoHelper.LookupString(0x4466), CryptoHelper.LookupString(0xde));
                                ConfigCache.SettingsStore.SaveFile();
                            }

                            else
                            {
                                RILCommonDebug.DBG(CryptoHelper.LookupString(0x47c6), false, CryptoHelper.LookupString(0x4456), CryptoHelper.LookupString(0x4212), 0x18f);
                                RILCommonDebug.ErrorLog(new Exception(CryptoHelper.LookupString(0x47ec)), true, CryptoHelper.LookupString(0x4456), CryptoHelper.LookupString(0x4212), 0x190);

                                Started = false;
                                OnServerStatusChanged(eServerStatus.RightsError, eWathcdogMessageType.None);
                                return;
                            }
                        }
                        else {
                            // CheckDBVersion returned false, so no restore is tried; this fails
                            // the same way as a missing server interface, with an auto-restart
                            // five minutes ahead.
                            RILCommonDebug.DBG(CryptoHelper.LookupString(0x483c), false, CryptoHelper.LookupString(0x4456), CryptoHelper.LookupString(0x4212), 0x198);
                            RILCommonDebug.ErrorLog(new Exception(CryptoHelper.LookupString(0x457a)), true, CryptoHelper.LookupString(0x4456), CryptoHelper.LookupString(0x4212), 0x199);
                            AutoRestartTime = DateTime.Now + FiveMinuteInterval;

                            Started = false;
                            OnServerStatusChanged(eServerStatus.ServerError, eWathcdogMessageType.Critical_ServerInterfaceIsNotRunning);
                            OnWatchdogMessage(this, new WatchdogMessageEventArgs(eWathcdogMessageType.Critical_ServerInterfaceIsNotRunning));
                            return;
                        }

                    }
                    else {
                        RILCommonDebug.DBG(CryptoHelper.LookupString(0x4864), false, CryptoHelper.LookupString(0x4456), CryptoHelper.LookupString(0x4212), 0x1a3);
                        RILCommonDebug.ErrorLog(new Exception(CryptoHelper.LookupString(0x457a)), true, CryptoHelper.LookupString(0x4456), CryptoHelper.LookupString(0x4212), 0x1a4);
                        AutoRestartTime = DateTime.Now + FiveMinuteInterval;

                        Started = false;
                        OnServerStatusChanged(eServerStatus.ServerError, eWathcdogMessageType.Critical_ServerInterfaceIsNotRunning);
                        OnWatchdogMessage(this, new WatchdogMessageEventArgs(eWathcdogMessageType.Critical_ServerInterfaceIsNotRunning));
                        return;
                    }
				}

				// A failed license check returns without changing Started, the status or
				// AutoRestartTime in this method.
				if(!CheckLicense(oRunInfo))
					return;
                
 

				try
				{
					// Three logging and popup settings come from run information. If reading them
					// throws, only logAllMessages is forced to true and the other two keep
					// whatever values they had.
					logAllMessages = oRunInfo.bShowdownloadSucceed;
					SavePanelFailedMessage = oRunInfo.bSavePanelFailedMessages;
					PopupOnCommunicationLost = oRunInfo.bPopupOnCommunicationLost;
				}
				catch
				{
					logAllMessages = true;
				}

                // Rights are read again after the restore path, which can change the database. A
                // login that cannot work stops startup without an auto-restart.
                SqlRightsInfo lastRight = ACDAL.BaseDB<BackupDB>.Instance.GetSqlRights();
                if (!lastRight.CanWork)
                {
                    RILCommonDebug.DBG(CryptoHelper.LookupString(0x48cc) + lastRight, false, CryptoHelper.LookupString(0x4456), CryptoHelper.LookupString(0x4212), 0x1c0);

                    Started = false;
                    OnServerStatusChanged(eServerStatus.ServerError, eWathcdogMessageType.Critical_SqlUserDoesNotHaveEnoughRightToStartTheApplication);
                    OnWatchdogMessage(this, new WatchdogMessageEventArgs(eWathcdogMessageType.Critical_SqlUserDoesNotHaveEnoughRightToStartTheApplication));
                    return;
                }

                // Run settings are applied before the event handlers are attached, so handlers
                // that fire right away see the applied settings.
                ApplyRunInfo(oRunInfo);

                // The external-photos choice from run information is stored on the shared
                // EmployeesDB instance that other employee operations read.
                Server.ACDAL.BaseDB<EmployeesDB>.Instance.bExternalFiles = oRunInfo.bExternalPhotos;

                /// Register events of manual operate panel between each two components
                ACDAL.BaseDB<PanelsDB>.Instance.PanelManualOperate +=
                    new EventHandler<EntityEventArgs>(OnPanelManualOperate);
                // These handlers connect panel, network, download, backup, run, and message events
                // from the data-layer singletons to this server instance.
                ACDAL.BaseDB<PanelsDB>.Instance.PanelTested +=
                    new EventHandler<EntityEventArgs>(OnPanelTested);
                ACDAL.BaseDB<PanelsDB>.Instance._evManualExtensionSearch +=
                    new EventHandler<EntityEventArgs>(OnManualExtensionSearch);
                ACDAL.BaseDB<NetworksDB>.Instance.StartedFindPanel +=
                    new EventHandler<EntityEventArgs>(OnStartedFindPanel);
                ACDAL.BaseDB<NetworksDB>.Instance.StoppedFindPanel +=
                    new EventHandler<EntityEventArgs>(OnStoppedFindPanel);

                ACDAL.BaseDB<DownloadDB>.Instance.DownloadInserted +=
                    new EventHandler<EntityEventArgs>(OnDownloadInserted);

                ACDAL.BaseDB<BackupDB>.Instance.BackupUpdated +=
                    new EventHandler<EntityEventArgs>(OnBackupUpdated);

                ACDAL.BaseDB<RunDB>.Instance.RunInfoChanged +=
                    new EventHandler<EntityEventArgs>(OnRunInfoChanged);

                ACDAL.BaseDB<MessagesDB>.Instance.MessageInserted +=
                    new EventHandler<SystemEventArgs>(OnMessageInserted);


                // Started is set true only after every check has passed and every handler is
                // attached.
                Started = true;
			}
			catch (Exception ex)
			{
                RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(0x4456), CryptoHelper.LookupString(0x4212), 0x1d9);
                RILCommonDebug.DBG(CryptoHelper.LookupString(0x4916), false, CryptoHelper.LookupString(0x4456), CryptoHelper.LookupString(0x4212), 0x1da);
                // Any exception not caught by an inner handler lands here and ends startup as a
                // server error, with an auto-restart scheduled five minutes ahead.
                AutoRestartTime = DateTime.Now + FiveMinuteInterval;

                Started = false;
                OnServerStatusChanged(eServerStatus.ServerError, eWathcdogMessageType.Critical_ServerInterfaceIsNotRunning);
                OnWatchdogMessage(this, new WatchdogMessageEventArgs(eWathcdogMessageType.Critical_ServerInterfaceIsNotRunning));

            }

        }
	}
	#endregion
}
