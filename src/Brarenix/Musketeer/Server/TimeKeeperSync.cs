using System;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;
using Brarenix.Musketeer.Shared.RILShared;

namespace Brarenix.Musketeer.Server
{
    /// <summary>
    /// Synchronisation of access events with the TimeKeeper attendance database
    /// (RunInfo.bTimeKeeper). This piece holds the running status the engine starts, stops and
    /// reports to clients; the transfer of events itself belongs to the TimeKeeper integration
    /// and is not part of this build, so the sync never reports itself ready.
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
        public bool IsReadyToSync => false;

        public void Start()
        {
            SetStatus(eTKStatus.Running);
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
