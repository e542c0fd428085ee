using System;
using System.Collections.Generic;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;

namespace Brarenix.Musketeer.Server
{
    public sealed partial class HlxNetwork
    {
        /// <summary>
        /// The network of one HLX panel (MainEngine.AddHlxNetwork). Nothing is opened or sent until StartPooling, or
        /// until the panel is enabled (OnEnabledChanged).
        /// </summary>
        internal HlxNetwork(AbstractHlxPanelInfo hpi)
        {
            bACLinks = new Dictionary<int, HLXACLinkInfo>();
            try
            {
                Info = hpi;

                ReadIniSettings();

                strNetworkName = MODULE_NAME + Info.ID;
                bufIn = new ByteBuffer { Name = strNetworkName + " Socket" };

                CreatePoolingThread();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, MODULE_NAME, Tracer.TAG);
            }
        }

        /// <summary>
        /// Set by StopPooling: the polling thread ends at its next pass (StartPooling clears it).
        /// </summary>
        private volatile bool bStopPooling;

        /// <summary>
        /// Stops polling (the engine's RemoveHlxNetwork, StopNetwork, a disabled panel): the network
        /// timer no longer wakes the polling thread, and the thread is woken once to end.
        /// </summary>
        public override void StopPooling(bool sync)
        {
            StopTimerLoop();
            bStopPooling = true;
            arePooling.Set();
        }
    }
}
