/*
 * Imports an old database from a path and a photo folder while forwarding status events. Run
 * subscribes OnImportOldDBStatus to the BackupDB singleton's ImportOldDBStatus event, runs the
 * import, and unsubscribes in finally. Each status event raised in the meantime is passed to the
 * RemotingServer given at construction.
 */
using System;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;

namespace Brarenix.Musketeer.Server.Messages
{
    internal sealed class ImportOldDbMessage : BaseDbMessage
    {
        #region C'tor / D'tor
        public ImportOldDbMessage(string path, string photofolder, RemotingServer server)
        {
            strPath = path;
            strPhotoFolder = photofolder;
            dbaAction = eDataBaseAction.ImportingOldDB;
            srvRemoting = server;
        }
        #endregion // C'tor / D'tor

        #region Data
        readonly string strPath;
        readonly string strPhotoFolder;
        readonly RemotingServer srvRemoting;
        #endregion // Data

        #region BaseDBMessage
        internal override void Run()
        {
            try
            {
                RILCommonDebug.DBG("Import Old DB " + strPath);
                BaseDB<BackupDB>.Instance.ImportOldDBStatus += OnImportOldDBStatus;
                BaseDB<BackupDB>.Instance.DoImportEarlierDBAS525(strPath, strPhotoFolder);
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
                DB.RestartDb = true;
            }
            finally
            {
                // Unsubscribing in finally keeps the handler from staying on the shared singleton
                // after a failure; otherwise it would forward later imports' events, and a second
                // Run would stack another handler.
                BaseDB<BackupDB>.Instance.ImportOldDBStatus -= OnImportOldDBStatus;
            }
        }

        private void OnImportOldDBStatus(object sender, Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.ImportOldDBArgs e)
        {
            // Forwarding errors are logged and swallowed, so they do not propagate back to the
            // code that raised the event.
            try
            {
                srvRemoting.FireImportOldDBStatus(e);
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
            }
        }
        #endregion // BaseDBMessage
    }
}
