/*
 * Hosts two WCF services and keeps them running. HostedServiceItem owns one ServiceHost: it opens
 * it, hooks the Faulted events of the host and of each channel listener, and on a fault aborts and
 * restarts by closing and reopening. Wcf_Hosting is a singleton holding both items. Starting opens
 * them in order and arms a 10-second timer that restarts any host found faulted; stopping closes
 * them and disarms the timer.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.RILShared;
using Wcf_Service;

namespace Brarenix.Musketeer.Server
{
    class HostedServiceItem : IHostHandling
    {
        public Type ServiceType { get; set; }

        /// <summary>
        /// Throws if ServiceType is unset, since ToString is called on it.
        /// </summary>
        public string Name => ServiceType.ToString();

        private ServiceHost Host { get; set; }


        private void OnChannelListenerFaulted(object sender, EventArgs e)
        {
            try
            {
                // If sender is not an IChannelListener, nothing is aborted and only the restart
                // runs.
                var theListener = sender as System.ServiceModel.Channels.IChannelListener;
                RILCommonDebug.ErrorLog(new CommunicationException("Service host " + Name + " ChannelListener is faulted"));
                theListener?.Abort();
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
            }
            // The restart sits outside the try, so it runs even when logging or aborting throws.
            RestartService();
        }

        private void OnHostFaulted(object sender, EventArgs e)
        {
            try
            {
                RILCommonDebug.ErrorLog(new CommunicationException("Service host " + Name + " is faulted"));
                Host?.Abort();
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
            }
            RestartService();
        }

        public void RestartService()
        {
            StopHosting();
            StartHosting();
        }

        public void StartHosting()
        {
            try
            {
                // A new host is built on every start. If Open throws, Host still refers to it, and
                // if that host is left Faulted the timer's next check restarts it.
                Host = new ServiceHost(ServiceType);
                Host.Faulted += OnHostFaulted;
                Host.Open();
                // Mono's net.tcp listener leaves an ambient transaction on the opening thread; later
                // database work on that thread would join it.
                System.Transactions.Transaction.Current = null;
                foreach (var dispatcher in Host.ChannelDispatchers)
                {
                    dispatcher.Listener.Faulted += OnChannelListenerFaulted;
                }
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
            }
        }

        public void StopHosting()
        {
            try
            {
                // Host is cleared only when Close succeeds. On a CommunicationException the same
                // host is aborted and stays referenced until the next start replaces it.
                Host?.Close();
                Host = null;
            }
            catch (CommunicationException exc)
            {
                RILCommonDebug.ErrorLog(exc);
                Host?.Abort();
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
            }
        }

        public void ValidateHealth()
        {
            // A null host, before any start or after a clean stop, counts as healthy.
            if (Host?.State == CommunicationState.Faulted)
            {
                RILCommonDebug.ErrorLog(new CommunicationException(Name + " is in faulted state!"));
                RestartService();
            }
        }
    }

    internal sealed class Wcf_Hosting : IHostHandling
    {
        private System.Threading.Timer ServiceStateTimer { get; set; }
        private List<HostedServiceItem> HostedServices { get; } = new List<HostedServiceItem>();

        public static Wcf_Hosting Instance { get; } = new Wcf_Hosting();

        private Wcf_Hosting()
        {
            // The single-argument Timer starts disarmed, with infinite due time and period, so no
            // health check runs before StartHosting.
            ServiceStateTimer = new System.Threading.Timer(MonitorServiceCallback);
            HostedServices.AddRange(new[]
            {
                new HostedServiceItem { ServiceType = typeof(WCFCommService) },
                new HostedServiceItem { ServiceType = typeof(LprService) }
            });
        }

        private void MonitorServiceCallback(object state)
        {
            try
            {
                // A restart triggered here runs on the timer's callback thread.
                foreach (var hostedService in HostedServices)
                {
                    hostedService.ValidateHealth();
                }
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
            }
        }

        private void SetTimerState(bool enabled)
        {
            // 10000 ms sets both the first check and the repeat to 10 seconds; Infinite for both
            // disarms the timer.
            var StateValue = enabled ? 10000 : System.Threading.Timeout.Infinite;
            ServiceStateTimer.Change(StateValue, StateValue);
        }

        public void RestartService()
        {
            StopHosting();
            StartHosting();
        }

        public void StartHosting()
        {

            foreach (HostedServiceItem host in HostedServices)
            {
                host.StartHosting();
            }

            SetTimerState(true);
        }

        public void StopHosting()
        {
            foreach (HostedServiceItem host in HostedServices)
            {
                host.StopHosting();
            }
            SetTimerState(false);
        }
    }
}
