using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks.Dataflow;
using Metrics;
using Brarenix.Musketeer.Server.Messages;
using Brarenix.Musketeer.Server.Server_State;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;
using Brarenix.Musketeer.Shared.DahuaCamera;
using Brarenix.Musketeer.Shared.HikVisionLib;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.VitraxLib;

namespace Brarenix.Musketeer.Server
{
    /// <summary>
    /// The pieces of the engine that the other pieces use: its state, its construction and
    /// disposal, the engine timer and the server status.
    /// </summary>
    internal sealed partial class MainEngine
    {
        #region Fields

        /// <summary>
        /// Messages per operation handled by the engine.
        /// </summary>
        private static Meter EngineMessages { get; } = EventsContext.Meter("EngineMessages", Unit.Commands, TimeUnit.Seconds);

        /// <summary>
        /// The queue of messages that Handle_Messages drains.
        /// </summary>
        private readonly BufferBlock<BaseMessage> MessagesQueue = new BufferBlock<BaseMessage>();

        /// <summary>
        /// Held while the engine stops, so no message is handled half way through a teardown.
        /// </summary>
        private readonly object objQueueLock = new object();
        private readonly object objHikVisionLock = new object();
        private readonly object objDahuaLock = new object();

        /// <summary>
        /// The one-shot timer of MaintenanceTimer_Tick, re-armed at the end of every tick.
        /// </summary>
        private readonly System.Threading.Timer tmrMainEngine;

        /// <summary>
        /// True from StartEngine until StopEngine has torn everything down; Handle_Messages ends
        /// when it becomes false.
        /// </summary>
        private volatile bool bEngineWorks;

        /// <summary>
        /// Logs every queued message (the LogQueue key of the ini settings).
        /// </summary>
        private bool bLogQueue;

        private NetworkManagement _networkManagment;
        private LPR_Manager lprManager;
        private Dictionary<int, AccAreaInfo> dctCarParkings = new Dictionary<int, AccAreaInfo>();
        private Dictionary<int, VitraxServerObject> dctVitrax = new Dictionary<int, VitraxServerObject>();
        private Dictionary<int, HikVisionCameraObject> dctHikVisionCameras = new Dictionary<int, HikVisionCameraObject>();
        private Dictionary<int, DahuaCameraObject> dctDahuaCameras = new Dictionary<int, DahuaCameraObject>();

        /// <summary>
        /// The database work (backup, import, clear, ...) that runs while the engine is stopped;
        /// DoDbWork runs it.
        /// </summary>
        private BaseDbMessage bdmDbWork;

        /// <summary>
        /// This server's row in the logon table.
        /// </summary>
        private LogonServerInfo lsiLogon;

        private BackupInfo[] infNextBackups;
        private DateTime dtNextBackupsDate;
        private ExtraActionInfo[] infNextExtraActions;

        private DateTime dtCurrentTime = DateTime.Now;
        private DateTime dtLastVitraxUpdate;
        private DateTime dtLastClearDuplicate;
        private DateTime dLastStatusSent;

        #endregion Fields

        /// <summary>
        /// Raised on every tick of the engine timer, before the maintenance work of the tick.
        /// </summary>
        public event EventHandler TimerTick;

        /// <summary>
        /// Raised after the engine handled a panel's status change (OnPanelStatusChanged), with the
        /// panel and its previous status.
        /// </summary>
        public event EventHandler<StatusChangedEventArgs> PanelStatusChanged;

        /// <summary>
        /// Tells the engine's own listeners of a panel status change; a listener's error is logged.
        /// </summary>
        private void Fire(StatusChangedEventArgs args)
        {
            try
            {
                PanelStatusChanged?.Invoke(this, args);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        /// <summary>
        /// The facade, as the networks call it through the engine.
        /// </summary>
        internal static ServerDatabase DB => ServerDatabase.Instance;

        private MainEngine()
        {
            ServerRemoting = RemotingServer.Instance;
            dctHlxNetworks = new Dictionary<int, HlxNetwork>();
            tmrMainEngine = new System.Threading.Timer(OnMainEngineTimer, null, Timeout.Infinite, Timeout.Infinite);
            // Plates sent through LprService reach the engine only while it works (Push).
            Wcf_Service.LprService.DataReceived += AddLprServiceData;
        }

        public void Dispose()
        {
            try
            {
                StopMainEngineTimer();
                tmrMainEngine.Dispose();
                MessagesQueue.Complete();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        #region Timer

        private void StartMainEngineTimer()
        {
            tmrMainEngine.Change(TIMER_LOOP, Timeout.InfiniteTimeSpan);
        }

        private void StopMainEngineTimer()
        {
            tmrMainEngine.Change(Timeout.Infinite, Timeout.Infinite);
        }

        private void OnMainEngineTimer(object state)
        {
            try
            {
                TimerTick?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
            MaintenanceTimer_Tick(state);
        }

        #endregion Timer

        #region Server status

        /// <summary>
        /// The status of the whole server: running, or running with errors when a network or an
        /// HLX panel is not in its normal state.
        /// </summary>
        private eServerStatus CheckServerStatus()
        {
            eServerStatus status = eServerStatus.Running;
            try
            {
                if (NetworksManager.Instance.GetNetworks().Any(n => IsNetworkInError((eNetworkStatus)n.Info.wStatus)) ||
                    dctHlxNetworks.Values.Any(h => h.Info.wStatus != (ushort)eHlxStatus.Running && h.Info.wStatus != (ushort)eHlxStatus.Disabled))
                {
                    status = eServerStatus.RunningErrors;
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
            SystemState.ServerStatus = status;
            return status;
        }

        /// <summary>
        /// The network states that mean the network does not work as configured.
        /// </summary>
        private static bool IsNetworkInError(eNetworkStatus status)
        {
            switch (status)
            {
                case eNetworkStatus.HasFail:
                case eNetworkStatus.WrongAddr:
                case eNetworkStatus.Disconnected:
                case eNetworkStatus.ConnectionError:
                case eNetworkStatus.Error:
                case eNetworkStatus.ErrorNotUsed:
                case eNetworkStatus.PORT_ALREADY_IN_USE:
                case eNetworkStatus.PORT_ALREADY_IN_USE_BY_OTHER_DEVICE:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Tells the clients the server status again, after a change to the networks.
        /// </summary>
        internal void RenewServerStatus()
        {
            try
            {
                ServerRemoting.FireServerStatusChanged(new ServerStatusChangedEventArgs(CheckServerStatus()));
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        #endregion Server status

        /// <summary>
        /// Entities changed in the database reach the running engine (networks and panels through
        /// NetworkManagement, HLX panels, HikVision cameras and car parks through the engine's own
        /// methods) and go out to the clients.
        /// </summary>
        private void OnEntitiesChanged(object sender, EntitiesChangedEventArgs args)
        {
            try
            {
                RILCommonDebug.DBG("OnEntitiesChanged " + args.Type + " " + args.Action);
                foreach (BaseEntityInfo info in args.Entities ?? new BaseEntityInfo[0])
                {
                    try
                    {
                        OnEntityChanged(info, args.Type, args.Action);
                    }
                    catch (Exception ex)
                    {
                        RILCommonDebug.ErrorLog(ex);
                    }
                }
                ServerRemoting.FireEntitiesChanged(args);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        private void OnEntityChanged(BaseEntityInfo info, EntityType type, EntityAction action)
        {
            switch (type)
            {
                case EntityType.Network:
                    if (action == EntityAction.Insert)
                        _networkManagment.OnNetworkInserted((BaseNetworkInfo)info);
                    else if (action == EntityAction.Update)
                        _networkManagment.OnNetworkUpdated((BaseNetworkInfo)info);
                    else
                        _networkManagment.OnNetworkDeleted((BaseNetworkInfo)info);
                    break;
                case EntityType.Panel:
                    if (action == EntityAction.Insert)
                        _networkManagment.OnPanelInserted((BasePanelInfo)info);
                    else if (action == EntityAction.Update)
                        _networkManagment.OnPanelUpdated((BasePanelInfo)info);
                    else
                        _networkManagment.OnPanelDeleted((BasePanelInfo)info);
                    break;
                case EntityType.HlxPanel:
                    // As UpdateHlxNetworks loads them at the start.
                    if (action == EntityAction.Insert && !dctHlxNetworks.ContainsKey(info.ID))
                        AddHlxNetwork((AbstractHlxPanelInfo)info).StartPooling();
                    else if (action == EntityAction.Delete)
                        RemoveHlxNetwork(info.ID);
                    break;
                case EntityType.HikVisionCamera:
                    // A changed camera is logged in again with its new settings; the licence's
                    // channels are counted by UpdateHikVisionCameras.
                    if (action != EntityAction.Insert)
                        lock (objHikVisionLock)
                            RemoveHikVisionCamera(info.ID);
                    if (action != EntityAction.Delete)
                        UpdateHikVisionCameras();
                    break;
                case EntityType.AccessArea:
                    // Car parks as UpdateCarParkings loads them at the start.
                    UpdateCarParkings();
                    break;
            }
        }
    }
}
