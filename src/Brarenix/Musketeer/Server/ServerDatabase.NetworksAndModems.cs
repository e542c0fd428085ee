/*
 * Exposes network, modem and message operations of the server database as thin wrappers that
 * forward each call to the NetworksDB or MessagesDB singleton. Every public method first calls
 * EnsureReadyAndTrack with its own name and only then delegates inside a try block. Failures are
 * logged through RILCommonDebug.ErrorLog and never rethrown. Read methods may retry by calling
 * themselves and otherwise return 0, null or false, insert and update return null, and void
 * methods simply return. The three modem methods touch no database; they raise modem events
 * carrying the network entity, and OnMessageInserted relays to subscribers of
 * messageInsertedHandler.
 */
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;
using System;

namespace Brarenix.Musketeer.Server
{
    public sealed partial class ServerDatabase : IServerDB, IAccessGrp, IGeneralCComm, IACComm, ICards, IDepartment, IDoors, IHasAlarm, IEmployees, IEvent, IHoliday, IMessage, INetworks, IPanels, IReaders, ITimeZone, IOperator, IAccReaderTZ, IProtocol, IAreaReader, IAccessArea, IStatusMap, ISiteCode, IInput, IOutput, IInputGroup, IOutputGroup, IInputPanel, IOutputPanel, ILinksPanel, ILinkAlarmPC, IAntipReader, IGlobalAp, ISlot, IDownload, IEmployeeUserField, IBackup, IRun, IColor, IUserField, IUserFieldList, ICompanyDetails, IPanelFilter, IAlarm, IViTraxServer, ICameraViTrax, ICameraOptions, ICameraSnapshots, IReaderAccess, IDoorWarning, INetworksDaylight, IEventFilter, IHlxPanel, IHlxAutomationSettings, IHlxMessage, IHlxZone, IHlxEnrollment, IHlxDelays, IHlxAutoArming, IHlxSirens, IHlxGeneralSecurity, IHlxExtendedOption, IHlxCommunication, IHlxGprs, IHlxPrivateReporting, IHlxCentralStation, IHlxMiscellaneous, IHlxProtocol, IHlxSecurity, IHlxEvent, IHLXACLink, IHLXACLinkVideoPopup, IHLXDoorRemoteActivation, IHLXReaderRemoteActivation, IUserGroupCarParking, IExtraAction, ITASchedule, ITAPayment, ITABreak, ITATimegroup, ITAReaders, ITAReport, ITAPreview, ITAEvents, ITADetails, IReaderRuleData, IReaderFormat, IReaderFormatRules, IUserCardAndCardGroup, ICardAutomations, ICardClubDesign, IUserStatus, IHikVisionServer, IHikVisionCamera, IInterlink, ICardDesignField, ITimeKeeper, ISite, ILprServer, IVehicle, IVehicleManufactor, IVehicleType, IVehicleAccessGroup, IVehicleAccessGrpCameraTZ, ILPROutput
    {
        /// <summary>
        /// Raises the message-inserted event to whatever handlers are stored in
        /// messageInsertedHandler, passing the original sender and arguments through unchanged.
        /// </summary>
        private void OnMessageInserted(object sender, SystemEventArgs args)
        {
            try
            {
                EventHandler<SystemEventArgs> handler;
                
                // Copying the field to a local before the null check means a handler removed by
                // another thread between the check and the call cannot turn the invocation into a
                // null dereference.
                handler = this.messageInsertedHandler;
                if (handler != null)
                {
                    handler(sender, args);
                }
            }
            catch (Exception e)
            {
                // An exception thrown by a subscriber is logged here instead of reaching the code
                // that raised the event; with a multicast delegate, subscribers after the one that
                // threw are not invoked.
                RILCommonDebug.ErrorLog(e, true, nameof(OnMessageInserted), nameof(ServerDatabase), 8314);
            }
        }

        /// <summary>
        /// Counts messages for one panel and action text by delegating to MessagesDB; it follows
        /// the same ready check, log and retry pattern as the network reads below.
        /// </summary>
        public int GetMessagesCountSDCard(string tActionEng, int IdPanel)
        {
            EnsureReadyAndTrack(nameof(GetMessagesCountSDCard));
            try
            {
                return MessagesDB.Instance.GetMessagesCountSDCard(tActionEng, IdPanel);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, nameof(GetMessagesCountSDCard), nameof(ServerDatabase), 8327);
                // Retry rule shared by the read methods: the method calls itself again only when
                // GetCallerFunction(1) and GetCallerFunction(2) return different values, otherwise
                // it returns the default, here 0. This comparison is the only guard on the
                // recursion. A failed count therefore returns 0, the same value as a panel with no
                // matching messages.
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetMessagesCountSDCard(tActionEng, IdPanel) : 0;
            }
        }

        public string GetDesc(int id)
        {
            EnsureReadyAndTrack(nameof(GetDesc));
            try
            {
                return NetworksDB.Instance.GetDesc(id);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, nameof(GetDesc), nameof(ServerDatabase), 8343);
                // On a failure where no retry happens, null is returned, so callers must handle a
                // missing description as well as an unknown id.
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetDesc(id) : null;
            }
        }
       

        public int GetFreeNetworkSecond()
        {
            EnsureReadyAndTrack(nameof(GetFreeNetworkSecond));
            try
            {
                return NetworksDB.Instance.GetFreeNetworkSecond();
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, nameof(GetFreeNetworkSecond), nameof(ServerDatabase), 8357);
                // As with the message count, a failed lookup yields 0, which a caller cannot tell
                // apart from a real result of 0.
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetFreeNetworkSecond() : 0;
            }
        }

        public BaseNetworkInfo GetNetworkById(int id)
        {
            EnsureReadyAndTrack(nameof(GetNetworkById));
            try
            {
                return NetworksDB.Instance.GetNetworkById(id);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, nameof(GetNetworkById), nameof(ServerDatabase), 8371);
                // Returns null when the lookup fails and no retry is made, the same as when no
                // network matches the id, if NetworksDB returns null for that case.
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetNetworkById(id) : null;
            }
        }

        public NetworkInfo GetNetworkByCamera(int cam)
        {
            EnsureReadyAndTrack(nameof(GetNetworkByCamera));
            try
            {
                // Looks up the network tied to a camera number and returns the richer NetworkInfo
                // type rather than BaseNetworkInfo.
                return NetworksDB.Instance.GetNetworkByCamera(cam);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, nameof(GetNetworkByCamera), nameof(ServerDatabase), 8385);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetNetworkByCamera(cam) : null;
            }
        }

        public BaseNetworkInfo[] GetNetworks()
        {
            EnsureReadyAndTrack(nameof(GetNetworks));
            try
            {
                // Delegates the full listing to NetworksDB; on failure without retry, the result
                // is null rather than an empty array, so callers iterating it need a null check.
                return NetworksDB.Instance.GetNetworks();
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, nameof(GetNetworks), nameof(ServerDatabase), 8399);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetNetworks() : null;
            }
        }

        public BaseNetworkInfo[] GetFullNetworks()
        {
            EnsureReadyAndTrack(nameof(GetFullNetworks));
            try
            {
                // Same contract as GetNetworks: delegated as-is, with null on an unretried
                // failure.
                return NetworksDB.Instance.GetFullNetworks();
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, nameof(GetFullNetworks), nameof(ServerDatabase), 8413);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetFullNetworks() : null;
            }
        }

        public BaseNetworkInfo[] GetNetworksEnabled()
        {
            EnsureReadyAndTrack(nameof(GetNetworksEnabled));
            try
            {
                // The enabled filter is applied by NetworksDB, not here; this wrapper adds only
                // the ready check and error handling.
                return NetworksDB.Instance.GetNetworksEnabled();
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, nameof(GetNetworksEnabled), nameof(ServerDatabase), 8427);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetNetworksEnabled() : null;
            }
        }

        public BaseNetworkInfo[] GetNetworksByType(eNetworkType t, eAcNetType eAcType = eAcNetType.All)
        {
            EnsureReadyAndTrack(nameof(GetNetworksByType));
            try
            {
                // eAcType defaults to eAcNetType.All, so a caller passing only the network type
                // gets every AC sub-type; the retry passes both arguments again so the same filter
                // is reused.
                return NetworksDB.Instance.GetNetworksByType(t, eAcType);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, nameof(GetNetworksByType), nameof(ServerDatabase), 8441);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetNetworksByType(t, eAcType) : null;
            }
        }

        public BaseNetworkInfo[] GetNetworksByTypeEnabled(eNetworkType t)
        {
            EnsureReadyAndTrack(nameof(GetNetworksByTypeEnabled));
            try
            {
                // Unlike GetNetworksByType, this variant takes no AC sub-type argument.
                return NetworksDB.Instance.GetNetworksByTypeEnabled(t);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, nameof(GetNetworksByTypeEnabled), nameof(ServerDatabase), 8455);
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetNetworksByTypeEnabled(t) : null;
            }
        }

        public bool IsNetworkAddressUnique(BaseNetworkInfo info)
        {
            EnsureReadyAndTrack(nameof(IsNetworkAddressUnique));
            try
            {
                return NetworksDB.Instance.IsNetworkAddressUnique(info);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, nameof(IsNetworkAddressUnique), nameof(ServerDatabase), 8469);
                // Because of the && operator, when the caller frames match no retry is made and
                // the result is false, so a failure is reported as the address not being unique.
                // When they differ, the retried call's answer is returned.
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) && IsNetworkAddressUnique(info);
            }
        }

        /// <summary>
        /// Deletes using the whole entity. This overload and the id overload both track and log
        /// under the same name, so logs do not show which one failed.
        /// </summary>
        public void DeleteNetwork(BaseNetworkInfo info)
        {
            EnsureReadyAndTrack(nameof(DeleteNetwork));
            try
            {
                NetworksDB.Instance.DeleteNetwork(info);
            }
            catch (Exception e)
            {
                // A failed delete is only logged; the caller gets no return value or exception
                // telling it the network still exists.
                RILCommonDebug.ErrorLog(e, true, nameof(DeleteNetwork), nameof(ServerDatabase), 8486);
            }
        }

        public void DeleteNetwork(int id)
        {
            EnsureReadyAndTrack(nameof(DeleteNetwork));
            try
            {
                // Deletes by key alone; the error handling matches the entity overload.
                NetworksDB.Instance.DeleteNetwork(id);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, nameof(DeleteNetwork), nameof(ServerDatabase), 8502);
            }
        }

        public BaseNetworkInfo InsertNetwork(BaseNetworkInfo info)
        {
            EnsureReadyAndTrack(nameof(InsertNetwork));
            try
            {
                // The returned entity comes from NetworksDB and may differ from the passed-in
                // info, for example by carrying a stored key, so callers should use the result
                // rather than their input.
                var result = NetworksDB.Instance.InsertNetwork(info);

                return result;
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, nameof(InsertNetwork), nameof(ServerDatabase), 8520);
                // Insert does not retry itself; null is the only sign of failure.
                return null;
            }
        }

        public void ModemInitialization(NetworkInfo info)
        {
            EnsureReadyAndTrack(nameof(ModemInitialization));
            try
            {
                // Raises the modem-initialize event with the network wrapped in EntityEventArgs;
                // the second argument is 0 in all three modem methods, and no database call is
                // made.
                OnModemInitialize(this, new EntityEventArgs(info, 0));
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, nameof(ModemInitialization), nameof(ServerDatabase), 8534);
            }
        }

        public void ModemConnecting(NetworkInfo info)
        {
            EnsureReadyAndTrack(nameof(ModemConnecting));
            try
            {
                // Same pattern as ModemInitialization, routed to OnModemConnect.
                OnModemConnect(this, new EntityEventArgs(info, 0));
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, nameof(ModemConnecting), nameof(ServerDatabase), 8547);
            }
        }

        public void ModemDisconnecting(NetworkInfo info)
        {
            EnsureReadyAndTrack(nameof(ModemDisconnecting));
            try
            {
                // Same pattern again, routed to OnModemDisconnect; any exception from raising the
                // event is logged and swallowed.
                OnModemDisconnect(this, new EntityEventArgs(info, 0));
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, nameof(ModemDisconnecting), nameof(ServerDatabase), 8560);
            }
        }
        
        public BaseNetworkInfo UpdateNetwork(BaseNetworkInfo info)
        {
            EnsureReadyAndTrack(nameof(UpdateNetwork));
            try
            {
                // Returns the entity produced by NetworksDB, or null on failure with no retry,
                // matching InsertNetwork.
                return NetworksDB.Instance.UpdateNetwork(info);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, nameof(UpdateNetwork), nameof(ServerDatabase), 8576);
                return null;
            }
        }

        public BaseNetworkInfo UpdateNetwork(BaseNetworkInfo info, bool hidden)
        {
            EnsureReadyAndTrack(nameof(UpdateNetwork));
            try
            {
                // Overload that also passes the hidden flag through to NetworksDB. It shares its
                // tracking and log name with the single-argument overload.
                return NetworksDB.Instance.UpdateNetwork(info, hidden);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, nameof(UpdateNetwork), nameof(ServerDatabase), 8593);
                return null;
            }
        }

        public void UpdateNetworkStatus(int id, eNetworkStatus status)
        {
            EnsureReadyAndTrack(nameof(UpdateNetworkStatus));
            try
            {
                // Changes only the status of the network with this id; failures are logged and
                // otherwise silent.
                NetworksDB.Instance.UpdateNetworkStatus(id, status);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, nameof(UpdateNetworkStatus), nameof(ServerDatabase), 8610);
            }
        }

        public void StartFindPanel(NetworkInfo info)
        {
            EnsureReadyAndTrack(nameof(StartFindPanel));
            try
            {
                // Starts the panel search for this network through NetworksDB; a failure is only
                // logged, so the caller cannot tell whether the search started.
                NetworksDB.Instance.StartFindPanel(info);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, nameof(StartFindPanel), nameof(ServerDatabase), 8623);
            }
        }

        public void StopFindPanel(NetworkInfo info)
        {
            EnsureReadyAndTrack(nameof(StopFindPanel));
            try
            {
                // Counterpart of StartFindPanel with the same NetworkInfo argument and the same
                // silent failure handling.
                NetworksDB.Instance.StopFindPanel(info);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e, true, nameof(StopFindPanel), nameof(ServerDatabase), 8636);
            }
        }
    }
}
