/*
 * Keeps one process-wide registry of network objects, keyed by the integer ID read from their
 * Info, and runs a background loop that polls them. Add, Remove and RemoveAll change the
 * dictionary under a shared static lock. Add starts polling, and removing the last entry or
 * calling RemoveAll stops it, which also starts or stops NetworkConnectionStatusManager. The poll
 * loop runs on a thread-pool thread, takes a snapshot of the networks on each pass and calls Pool
 * on each enabled one. When VDebug.NetworkManager is set, the three mutators and the poll loop do
 * nothing, while the read methods still work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Shared.RILShared;
using System.Threading;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server
{
    public class NetworksManager
    {
        /// <summary>
        /// Keyed by BaseEntityInfo.ID, so adding a network whose ID is already present replaces the
        /// old entry without disposing it.
        /// </summary>
        private readonly Dictionary<int, IAcNetwork> _networks;

        /// <summary>
        /// Static while the dictionary belongs to the instance; because only the single static
        /// instance is created here, this one lock guards every read and write of _networks and the
        /// starting and stopping of polling.
        /// </summary>
        private static object locker = new object();
        /// <summary>
        /// Set true on start and false on stop, both under the lock, but read by the poll thread
        /// without it.
        /// </summary>
        private bool ContinuePooling { get; set; }

        /// <summary>
        /// The number of the poll loop started last; an older loop ends when it wakes.
        /// </summary>
        private int poolingRun;

        private static readonly NetworksManager instance;
        // Explicit static constructor to tell the compiler
        // not to mark the type as beforefieldinit.
        static NetworksManager()
        {
            instance = new NetworksManager();
        }

        private NetworksManager()
        {
            _networks = new Dictionary<int, IAcNetwork>();
        }

        public static NetworksManager Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// Stops polling first, then disposes each network; a Dispose that throws is logged and the
        /// remaining networks are still disposed, and the dictionary is cleared afterwards.
        /// </summary>
        internal void RemoveAll()
        {
            if (VDebug.NetworkManager)
            {
                return;
            }
            try
            {
                lock (locker)
                {

                    RILCommonDebug.DBG("Server Start, Clear all networks", false, "ClearAllNetworks()", "NetworksManager");

                    StopPoolingThreads();

                    foreach (IAcNetwork network in _networks.Values)
                    {
                        try
                        {
                            network.Dispose();
                        }
                        catch (Exception ex)
                        {
                            RILCommonDebug.ErrorLog(ex, true, "ClearAllNetworks()", "NetworksManager");
                        }
                    }
                    _networks.Clear();

                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "ClearAllNetworks()", "NetworksManager");
            }
        }

        internal void Add(IAcNetwork network)
        {
            if (VDebug.NetworkManager)
            {
                return;
            }

            try
            {
                lock (locker)
                {

                    // If Info is not a BaseEntityInfo, the cast throws InvalidCastException, which
                    // the outer catch logs, and the network is not added.
                    RILCommonDebug.DBG(string.Format("Server Start, Add network id:{0} desc:{1}", ((BaseEntityInfo)network.Info).ID, ((BaseEntityInfo)network.Info).tDesc), false, "AddNetwork()", "NetworksManager");

                    _networks[((BaseEntityInfo)network.Info).ID] = network;
                    // Polling starts only when the flag is off, so repeated adds queue a single
                    // poll loop. After the flag is cleared, the next add starts a new one, and a
                    // loop still asleep from before ends when it wakes.
                    if (!ContinuePooling)
                    {
                        StartPoolingThreads();
                    }

                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "AddNetwork()", "NetworksManager");
            }
        }

        internal void Remove(int id)
        {
            if (!VDebug.NetworkManager)
            {
                try
                {
                    lock (locker)
                    {

                        RILCommonDebug.DBG(string.Format("Server Start, Remove network id:{0}", id), false, "RemoveNetwork()", "NetworksManager");
                        try
                        {
                            // For an unknown id the indexer throws KeyNotFoundException; it is
                            // logged here, and the following Remove call finds nothing to remove.
                            _networks[id].Dispose();
                        }
                        catch (Exception ex)
                        {
                            RILCommonDebug.ErrorLog(ex, true, "RemoveNetwork()", "NetworksManager");
                        }
                        _networks.Remove(id);
                        // Emptying the registry stops polling, so the next Add starts a fresh loop
                        // with a new run number.
                        if (!_networks.Any())
                        {
                            StopPoolingThreads();
                        }
                    }
                }
                catch (Exception ex)
                {
                    RILCommonDebug.ErrorLog(ex, true, "RemoveNetwork()", "NetworksManager");
                }
            }
        }

        internal IAcNetwork GetNetwork(int id)
        {
            IAcNetwork network = null;
            lock (locker)
            {
                _networks.TryGetValue(id, out network);
            }
            return network;
        }

        internal IList<IAcNetwork> GetNetworks()
        {
            IList<IAcNetwork> networks = null;
            lock (locker)
            {
                // ToArray copies the values under the lock, so callers, including the poll loop,
                // can iterate without holding the lock while Add and Remove change the dictionary.
                networks = _networks.Values.ToArray();
            }
            return networks ?? new List<IAcNetwork>();
        }

        internal bool IsNetworkExist(int id)
        {
            lock (locker)
            {
                return _networks.ContainsKey(id);
            }
        }

        internal int GetConnectionCount()
        {
            lock (locker)
            {
                return _networks.Count;
            }
        }

        private void StartPoolingThreads()
        {
            // Set before queuing and inside the caller's lock, so a second Add sees the flag
            // already on and queues no extra loop.
            ContinuePooling = true;
            try
            {
                RILCommonDebug.DBG("Server Start, Enter...   ", false, "StartPoolingThreads()", "NetworksManager");

                // Pre-increment gives each loop a new number as its state, so an older loop ends
                // even if the flag was turned back on before it woke. Example: a stop, then an
                // Add, moves poolingRun from 1 to 2; loop 1 wakes, sees 1 != 2 and exits.
                ThreadPool.QueueUserWorkItem(new WaitCallback(PoolAllNetworks), ++poolingRun);
                //start the Network Sync Threads...
                NetworkConnectionStatusManager.Instance.Start();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "StartPoolingThreads()", "NetworksManager");
            }
        }

        private void StopPoolingThreads()
        {
            RILCommonDebug.DBG("Server Start, Enter...   ", false, "StopPoolingThreads()", "NetworksManager");

            // Does not wait for the loop; it only clears the flag, which the loop reads after its
            // sleep.
            ContinuePooling = false;
            
            NetworkConnectionStatusManager.Instance.Stop();
        }

        private void PoolAllNetworks(object state)
        {
            if (!VDebug.NetworkManager)
            {
                try
                {
                    Thread.CurrentThread.Name = "NetworksManager.PoolNetwork";
                    // The UI culture is built from the database's current language, used as a
                    // culture identifier number.
                    Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo((int)ServerDatabase.Instance.CurLanguage);


                    // This is a do-while, so at least one pass runs. The flag and the loop's
                    // number are checked only after the sleep, so a stop takes effect up to 10 or
                    // 30 seconds later.
                    do
                    {
                        // No network is polled until the database connection exists; the check is
                        // repeated every 30 seconds.
                        if (!ServerDatabase.Instance.GetConnectionCreated())
                        {
                            RILCommonDebug.DBG("Server Start, PoolNetwork waiting for connection to be created...", false, "PoolNetwork()", "NetworksManager");
                            Thread.Sleep(30 * 1000);
                        }
                        else
                        {
                            IList<IAcNetwork> currentn = GetNetworks();
                            foreach (IAcNetwork network in currentn)
                            {
                                // Disabled networks stay in the registry and are skipped on every
                                // pass.
                                if (!network.Enabled)
                                    continue;

                                // Pool runs without the lock, working from the snapshot, so slow
                                // polls do not block Add or Remove.
                                network.Pool();
                            }
                            Thread.Sleep(10 * 1000);
                        }
                    }
                    while (ContinuePooling && (int)state == poolingRun);
                }
                catch (Exception ex)
                {
                    // An exception from Pool ends this loop. ContinuePooling stays true, so Add
                    // will not start another loop until a stop clears the flag.
                    RILCommonDebug.ErrorLog(ex, true,"PoolNetwork()", "NetworksManager");
                }
            }
        }
    }
}
