/*
 * Reads and changes the embedded log level of an AC825 network by queuing request messages on it.
 * A read is answered asynchronously: GetLogSeverity sends a request, then blocks on a shared
 * static EventTask until PublishSeverity hands in the reply or three seconds pass. Because that
 * task is static, all instances and all concurrent reads share one signal and one stored value.
 */
using Brarenix.Musketeer.Server.Messages.Protocol825;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;
using System;
using System.Threading;

namespace Brarenix.Musketeer.Server
{
    public class LogSeverity : IPanelLogSeverity
    {
        /// <summary>
        /// Hands a value from a publisher to a waiting thread. The manual-reset event stays
        /// signalled after Set until Reset is called, so a reply published before Wait starts is
        /// still seen.
        /// </summary>
        private class EventTask<T> : IDisposable
        {
            #region Local Properties

            private ManualResetEvent mre { get; } = new ManualResetEvent(false);

            #endregion

            #region Public Properties

            public T Data { get; private set; }

            #endregion

            #region Public methods

            public bool Wait(int millisecondsTimeout)
            {
                return mre.WaitOne(millisecondsTimeout);
            }

            public void PublishMessage(T data)
            {
                // Data is stored before Set so that the woken waiter reads the new value.
                Data = data;
                mre.Set();
            }

            public void Reset()
            {
                mre.Reset();
            }

            public void Dispose()
            {
				try {
	                mre.Dispose();
				}
				catch (Exception e){
	                RILCommonDebug.ErrorLog(e);
				}
            }

            #endregion
        }

        #region Private Properties

        private static EventTask<eEmbeddedLogSeverity> severityTask { get; } =
                new EventTask<eEmbeddedLogSeverity>();

        #endregion

        #region Public Properties

        public static LogSeverity Instance { get; set; } = new LogSeverity();

        #endregion
        /// <summary>
        /// Get the Log severity
        /// </summary>
        /// <param name="networkId">The network id</param>
        public eEmbeddedLogSeverity GetLogSeverity(int networkId)
        {
            try
            {
                var network = NetworksManager.Instance.GetNetwork(networkId) as Ac825Network;
                if (network == null)
                    return eEmbeddedLogSeverity.LS_NO_LOG;

                // Reset comes first so that a reply left over from an earlier request cannot end
                // this wait at once.
                severityTask.Reset();
                int seqNumber = 0;
                int controllerId = 1;
                bool isAdded = network.AddMessage(new GetLogSeverityMessage(seqNumber, network.Info.ID, controllerId, 0));

                // A timeout, a network that is not an Ac825Network, or an exception all return
                // LS_NO_LOG.
                if (severityTask.Wait(3000)) return severityTask.Data;
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e);
            }
            return eEmbeddedLogSeverity.LS_NO_LOG;
        }
        /// <summary>
        /// Sets severity of embedded log to level that is parameter
        /// </summary>
        /// <param name="networkId">The network id</param>
        /// <param name="severity">The log severity value</param>
        public bool SetLogSeverity(int networkId, eEmbeddedLogSeverity severity)
        {
            try
            {
                var network = NetworksManager.Instance.GetNetwork(networkId) as Ac825Network;
                if (network == null) return false;

                int seqNumber = 0;
                int controllerId = 1;
                // The result is only what AddMessage returns; no reply is awaited here.
                return network.AddMessage(new SetLogSeverityMessage(seqNumber, network.Info.ID, controllerId, (byte)severity));
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e);
            }
            return false;
        }

        public void PublishSeverity(eEmbeddedLogSeverity severity)
        {
            severityTask.PublishMessage(severity);
        }
    }
}
