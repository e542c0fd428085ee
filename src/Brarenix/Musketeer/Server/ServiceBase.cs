/*
 * Registers the Bio terminal services in the shared service locator and supplies the server-side
 * parts they use. These are snapshot storage and event reporting, network settings passed through
 * to the 9000 SDK, and factories that pick a discovery, enrollment or firmware-update service by
 * terminal family. BioBootstrap must run before anything resolves these interfaces from
 * BioServiceLocator. Snapshots live under the common application data folder as Bio\<model>\<MAC
 * with dashes>\<timestamp>.jpeg. GetSnapshotLocation supplies that path and GetSnapshotFromArchive
 * reads the file back.
 */
using Brarenix.Bio.Core;
using Brarenix.Bio.Data;
using Brarenix.Bio.Service;
using Brarenix.Bio.Terminal;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.SharedResources.Resources;
using System;
using System.IO;
using System.Windows.Forms;
using Brarenix.Bio.NetworkSDK9000;
using Brarenix.Bio.SDK8000.Network;
using Brarenix.Bio.SDK9000.Network;

namespace Brarenix.Musketeer.Server
{
    public class BioBootstrapService
    {
        /// <summary>
        /// Register maps an interface to a type for the locator to build, while RegisterSingle
        /// hands over an existing instance. As a result, IBioDBService and ITerminalsManager
        /// resolve to the existing BioDBService and TerminalsManager objects.
        /// </summary>
        public static void BioBootstrap()
        {
            IBioServiceLocator serviceLocator = BioServiceLocator.Instance;
            serviceLocator.Register<IBioDBMessageLogger, BioDBMessageLogger>();
            serviceLocator.Register<IBioLogger, BioLogger>();
            serviceLocator.RegisterSingle<IBioDBService>(BioDBService.Instance);
            serviceLocator.Register<IBioDiscoveryServiceFactory, BioDiscoveryServiceFactory>();
            serviceLocator.Register<IBioSnapshotService, BioSnapshotService>();
            serviceLocator.Register<IBioDiscoveryService, Bio.Service.BioDiscoveryService>();
            serviceLocator.Register<IBioEnrollmentServiceFactory, BioEnrollmentServiceFactory>();
            serviceLocator.Register<IBioEnrollmentService, Bio.Service.BioEnrollmentService>();
            serviceLocator.Register<IBioFirmwareUpdateServiceFactory, BioFirmwareUpdateServiceFactory>();
            serviceLocator.Register<IBioFirmwareUpdateService, Bio.Service.BioFirmwareUpdateService>();
            serviceLocator.Register<IBioFirmwarePathService, BioFirmwarePathService>();
            serviceLocator.Register<ITerminal8000Service, Terminal8000Service>();
            serviceLocator.Register<ITerminal9000Service, Terminal9000Service>();
            serviceLocator.RegisterSingle<ITerminalsManager>(TerminalsManager.Instance);
            serviceLocator.Register<IBioNetworkService, BioNetworkService>();
        }
    }

    public class BioSnapshotService : IBioSnapshotService
    {
        #region Fields

        public string BioFolder { get; } = "Bio";

        #endregion

        #region Properties

        public string AppDataFolder { get { return Application.CommonAppDataPath; } }
        
        #endregion

        #region Methods

        public string ModelFolder(ModelType model) => model.ToString();

        /// <summary>
        /// Colons are not allowed in Windows folder names, so MAC separators become dashes.
        /// </summary>
        public string MacAddressFolder(string mac) => mac.Replace(":", "-");

        /// <summary>
        /// The timestamp runs to hundredths of a second. GetSnapshotFromArchive repeats this
        /// format, so both must change together or archived files will not be found.
        /// </summary>
        public string SnapshotFileName(DateTime dateTime) => 
            dateTime.ToString("yyyyMMdd_HHmmssff") + ".jpeg";
        
        public string GetSnapshotLocation(DateTime dateTime, ModelType model, string mac)
        {
            // BIO_1000 terminals get no snapshot location, and no folder is created for them.
            if (model == ModelType.BIO_1000) return string.Empty;
            var path = Path.Combine(AppDataFolder, BioFolder, ModelFolder(model), 
                MacAddressFolder(mac));

            RILCommonDebug.DBG($"Trying to create folder {path}");
            // CreateDirectory builds every missing level and does nothing if the folder already
            // exists.
            Directory.CreateDirectory(path);
            RILCommonDebug.DBG($"Folder {path} created successfully.");

            return Path.Combine(path, SnapshotFileName(dateTime));
        }

        public void SendEventSnapshot(DateTime dateTime, string terminal, int readerId, int id, 
            string user)
        {
            try
            {
                // dtEventReal is the capture time passed in and dtEventUpload is the time of
                // recording. An empty user name is shown as the localized unknown string.
                var eventPanel = new Shared.ACEntities.EventPanelInfo
                {
                    iEventType = (byte)Shared.ACEntities.eEventType.iLogCardSnapshot,
                    iEventSubType = (byte)Shared.ACEntities.eEventSubType.iReader,
                    iEventSource = (byte)Shared.ACEntities.BaseEntityInfo.eSVRType.RDS,
                    tDesc = terminal,
                    tFullName = string.IsNullOrEmpty(user) ? Strings.strUnknown : user,
                    dtEventUpload = DateTime.Now,
                    dtEventReal = dateTime,
                    IdReader = readerId,
                    IdTerminal = id
                };

                // Listeners receive the record returned by InsertEvent, not the one built above.
                eventPanel = DB.Instance.InsertEvent(eventPanel);
                var eventArgs = new Shared.BrarenixSystemEventArgs.TerminalSnapshotEventArgs(eventPanel)
                { MethodName = "OnTerminalSnapshot" };

                RaiseTerminalSnapshot(eventArgs);
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e);
            }
        }

        private void RaiseTerminalSnapshot(Shared.BrarenixSystemEventArgs.TerminalSnapshotEventArgs e)
        {
            // If no handler is attached, nothing is raised; an exception thrown by a handler is
            // logged by the catch in SendEventSnapshot.
            DB.Instance.TerminalSnapshot?.Invoke(this, e);
        }

        public byte[] GetSnapshotFromArchive(DateTime dateTime, ModelType model, string mac)
        {
            // Rebuilds the same path as GetSnapshotLocation, but without creating folders and
            // without the BIO_1000 check. Returns null when the file does not exist.
            var path = Path.Combine(AppDataFolder, BioFolder, ModelFolder(model),
                MacAddressFolder(mac));
            var fileName = dateTime.ToString("yyyyMMdd_HHmmssff") + ".jpeg";
            var location = Path.Combine(path, fileName);
            var found = File.Exists(location) ? "found" : "not found";

            RILCommonDebug.DBG($"Snapshot {location} {found}");

            return File.Exists(location) ? File.ReadAllBytes(location) : null;
        }

        #endregion
    }

    public class BioNetworkService : IBioNetworkService
    {
        /// <summary>
        /// Both methods pass straight through to the Network_Bio9000_SDK singleton, whatever the
        /// terminal family.
        /// </summary>
        public BioNetworkInfo GeTerminalNetworkInfo(string mac)
        {
            return Network_Bio9000_SDK.Instance.GeTerminalNetworkInfo(mac);
        }

        public bool SetTerminalNetworkInfo(string mac, string strTerminalIP, string strSubnet, string strGateway, string strServerIP,
            int port)
        {
            return Network_Bio9000_SDK.Instance.SetTerminalNetworkInfo(mac, strTerminalIP, strSubnet, strGateway, strServerIP, port);
        }
    }

    public class BioDiscoveryServiceFactory : IBioDiscoveryServiceFactory
    {
        /// <summary>
        /// Each call returns a new service instance for the family; any value other than BIO8000 or
        /// BIO9000 throws ArgumentOutOfRangeException.
        /// </summary>
        public IBioDiscoveryService Create(TerminalFamily family)
        {
            switch (family)
            {
                case TerminalFamily.BIO8000:
                    return new Bio8000DiscoveryService();
                case TerminalFamily.BIO9000:
                    return new Bio9000DiscoveryService();
                default:
                    throw new ArgumentOutOfRangeException("family");
            }
        }
    }

    public class BioEnrollmentServiceFactory : IBioEnrollmentServiceFactory
    {
        public IBioEnrollmentService Create(TerminalFamily family)
        {
            switch (family)
            {
                case TerminalFamily.BIO8000:
                    return new Bio8000EnrollmentService();
                case TerminalFamily.BIO9000:
                    return new Bio9000EnrollmentService();
                default:
                    throw new ArgumentOutOfRangeException("family");
            }
        }
    }

    public class BioFirmwareUpdateServiceFactory : IBioFirmwareUpdateServiceFactory
    {
        public IBioFirmwareUpdateService Create(TerminalFamily family)
        {
            switch (family)
            {
                case TerminalFamily.BIO8000:
                    // BIO8000 has no firmware-update service, so callers get null rather than an
                    // exception and must check for it.
                    return null;
                case TerminalFamily.BIO9000:
                    return new Bio9000FirmwareUpdateService();
                default:
                    throw new ArgumentOutOfRangeException("family");
            }
        }
    }
}
