/*
 * An import job that reads from a path with config-only, no-message and preserve-event options.
 * Run passes them unchanged to DoImportNow on the BackupDB singleton.
 */
using System;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;

namespace Brarenix.Musketeer.Server.Messages
{
    internal sealed class ImportDbMessage : BaseDbMessage
    {
        #region C'tor / D'tor
        public ImportDbMessage(string path, bool configonly, bool nomessage, bool presveevent)
        {
            strBackupPath = path;
            bConfigOnly = configonly;
            bNoMessage = nomessage;
            dbaAction = eDataBaseAction.Importing;
            preserveevent = presveevent;
        }
        #endregion // C'tor / D'tor

        #region Data
        private readonly string strBackupPath;
        /// <summary>
        /// The options are fixed at construction and passed to DoImportNow in the order
        /// config-only, no-message, preserve-event.
        /// </summary>
        private readonly bool bConfigOnly, bNoMessage, preserveevent;        
        #endregion // Data

        #region BaseDBMessage
        internal override void Run()
        {
            try
            {
                RILCommonDebug.DBG("Import " + strBackupPath);
                BaseDB<BackupDB>.Instance.DoImportNow(strBackupPath, bConfigOnly, bNoMessage, preserveevent);
                // A restart is requested after every run, whether the import returns normally or
                // throws.
                DB.RestartDb = true;
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
                DB.RestartDb = true;
            }
        }
        #endregion // BaseDBMessage
    }
}
