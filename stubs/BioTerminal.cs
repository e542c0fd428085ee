// Stand-in for the biometric-terminal library (namespace Brarenix.Bio.Terminal): the service
// locator the program registers the terminal services with, and the terminals manager the engine
// starts and stops. There are no terminals here: while the manager runs, the device side (the
// method marked so below) hands it a snapshot a terminal took, and the manager stores it through
// the program's snapshot service as the real one does.
using System;
using System.Collections.Generic;
using System.IO;
using Brarenix.Bio.Core;
using Brarenix.Bio.Data;
using Brarenix.Bio.Service;

namespace Brarenix.Bio.Terminal
{
    /// <summary>
    /// The locator of the services the terminal libraries use.
    /// </summary>
    public class BioServiceLocator : IBioServiceLocator
    {
        private static readonly BioServiceLocator instance = new BioServiceLocator();
        private readonly Dictionary<Type, Func<object>> services = new Dictionary<Type, Func<object>>();

        public static IBioServiceLocator Instance
        {
            get { return instance; }
        }

        public void Register<TService, TImplementation>() where TImplementation : TService, new()
        {
            lock (services) services[typeof(TService)] = () => new TImplementation();
        }

        public void RegisterSingle<TService>(TService instance)
        {
            lock (services) services[typeof(TService)] = () => instance;
        }

        public TService Resolve<TService>()
        {
            Func<object> make;
            lock (services)
            {
                if (!services.TryGetValue(typeof(TService), out make))
                    throw new InvalidOperationException("No service registered for " + typeof(TService).FullName);
            }
            return (TService)make();
        }
    }

    /// <summary>
    /// Runs the connections to the terminals.
    /// </summary>
    public interface ITerminalsManager
    {
        void Start();

        void Stop();
    }

    public interface ITerminal8000Service
    {
    }

    public interface ITerminal9000Service
    {
    }

    /// <summary>
    /// The terminals manager.
    /// </summary>
    public class TerminalsManager : ITerminalsManager
    {
        private static readonly TerminalsManager instance = new TerminalsManager();

        public static TerminalsManager Instance
        {
            get { return instance; }
        }

        public bool IsRunning { get; private set; }

        public void Start()
        {
            IsRunning = true;
        }

        public void Stop()
        {
            IsRunning = false;
        }

        // ---- Device side: what a terminal reports, called by a test or a simulator ----

        /// <summary>
        /// Device side: the terminal of this model and MAC address, named terminal (record id
        /// terminalId, on reader readerId), took this picture of user at dateTime. While the
        /// manager runs, the picture is written where the program's snapshot service says and the
        /// service is told to store the event; returns whether that happened.
        /// </summary>
        public bool SimulateSnapshot(DateTime dateTime, ModelType model, string mac, string terminal, int readerId,
            int terminalId, string user, byte[] jpeg)
        {
            if (!IsRunning)
                return false;
            IBioSnapshotService snapshots = BioServiceLocator.Instance.Resolve<IBioSnapshotService>();
            string location = snapshots.GetSnapshotLocation(dateTime, model, mac);
            if (!string.IsNullOrEmpty(location))
                File.WriteAllBytes(location, jpeg);
            snapshots.SendEventSnapshot(dateTime, terminal, readerId, terminalId, user);
            return true;
        }
    }
}
