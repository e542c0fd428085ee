using System;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;
using Brarenix.Musketeer.Shared.RILShared;

namespace Brarenix.Musketeer.Server
{
    /// <summary>
    /// Synchronisation of access events with the TimeKeeper attendance database
    /// (RunInfo.bTimeKeeper): the running status the engine starts, stops and reports to clients.
    /// It runs only while the TimeKeeper database (ACDAL.TimeKeeperDB, a catalog of its own) exists
    /// and holds the synchronisation's tables; while it runs, the engine hands it access events
    /// (DB.TKInsertEvent). A start without that database is logged and leaves it disabled; a
    /// restart (DoRestartSyncronization, after ImportToTimeKeeper made the database) checks again.
    /// </summary>
    internal sealed class TimeKeeperSync
    {
        private readonly object objLock = new object();

        /// <summary>
        /// Raised on each change of RunningStatus.
        /// </summary>
        public event EventHandler<TKStatusChangedEventArgs> StatusChanged;

        public eTKStatus RunningStatus { get; private set; } = eTKStatus.Disabled;

        public bool IsRunning => RunningStatus == eTKStatus.Running;

        /// <summary>
        /// True when events can be handed to the TimeKeeper database.
        /// </summary>
        public bool IsReadyToSync => RunningStatus == eTKStatus.Running;

        public void Start()
        {
            bool bReady = false;
            try
            {
                bReady = DB.Instance.IsTimeKeeperDBExists() && DB.Instance.IsTimeKeeperDBValid();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
            if (!bReady)
            {
                RILCommonDebug.DBG("TimeKeeperSync: the TimeKeeper database does not exist or lacks its tables");
            }
            SetStatus(bReady ? eTKStatus.Running : eTKStatus.Disabled);
        }

        public void Stop()
        {
            SetStatus(eTKStatus.Disabled);
        }

        private void SetStatus(eTKStatus status)
        {
            eTKStatus prev;
            lock (objLock)
            {
                prev = RunningStatus;
                RunningStatus = status;
            }
            RILCommonDebug.DBG("TimeKeeperSync " + prev + " -> " + status);
            if (prev != status)
            {
                StatusChanged?.Invoke(this, new TKStatusChangedEventArgs(prev, status));
            }
        }
    }
}
