/*
 * A timer, started by Start, reads every polled network's Connected flag every five seconds and
 * logs a line when a network's state differs from the last one recorded for its ID, including the
 * first time an ID is seen. Stop disposes the timer and clears the recorded states, so after a
 * restart each network logs again.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Brarenix.Musketeer.Shared.RILShared;

namespace Brarenix.Musketeer.Server
{
    /// <summary>
    /// While the networks are polled, watches each network's connection and logs every change
    /// (connected or lost), every few seconds.
    /// </summary>
    internal sealed class NetworkConnectionStatusManager
    {
        private const int IntervalMs = 5000;
        /// <summary>
        /// Last state seen per network ID; a missing ID counts as a change.
        /// </summary>
        private readonly Dictionary<int, bool> lastConnected = new Dictionary<int, bool>();
        private readonly object sync = new object();
        private Timer timer;

        public static NetworkConnectionStatusManager Instance { get; } = new NetworkConnectionStatusManager();

        private NetworkConnectionStatusManager()
        {
        }

        public void Start()
        {
            lock (sync)
            {
                // A second Start while running keeps the existing timer.
                if (timer == null)
                    timer = new Timer(Check, null, IntervalMs, IntervalMs);
            }
        }

        public void Stop()
        {
            lock (sync)
            {
                timer?.Dispose();
                timer = null;
                lastConnected.Clear();
            }
        }

        private void Check(object state)
        {
            try
            {
                foreach (IAcNetwork network in NetworksManager.Instance.GetNetworks())
                {
                    // Read before the lock is taken; only the dictionary update is serialized with
                    // Stop.
                    bool connected = network.Connected;
                    lock (sync)
                    {
                        bool before;
                        if (!lastConnected.TryGetValue(network.Info.ID, out before) || before != connected)
                        {
                            lastConnected[network.Info.ID] = connected;
                            RILCommonDebug.DBG("Network " + network.Info.ID + (connected ? " connected" : " not connected"));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception ends this round early; the next tick tries again.
                RILCommonDebug.ErrorLog(ex);
            }
        }
    }
}
