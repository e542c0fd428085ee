/*
 * Describes one database backup job. The constructor stores the target path and file prefix and
 * records Backuping or Backup as the action. Run waits, then asks the BackupDB singleton to back
 * up; any failure is logged and requests a database restart.
 */
using System;
using System.Threading;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;

namespace Brarenix.Musketeer.Server.Messages
{
    internal sealed class BackupDbMessage : BaseDbMessage
    {
        #region C'tor / D'tor
        public BackupDbMessage(string path, bool periodic, string filepref)
        {
            strBackupPath = path;
            strFilePref = filepref;
            // Within this class the periodic flag only changes the action that Action and ToString
            // report.
            dbaAction = periodic ? eDataBaseAction.Backuping : eDataBaseAction.Backup;
        }
        #endregion // C'tor / D'tor

        #region Data
        private const int BACKUP_WAIT = 30000;
        private readonly string strBackupPath;
        private readonly string strFilePref;        
        #endregion // Data

        #region BaseDBMessage
        internal override void Run()
        {
            try
            {
                RILCommonDebug.DBG("Backup " + strBackupPath);
                // Blocks the calling thread for BACKUP_WAIT milliseconds, that is 30 seconds,
                // before the backup starts.
                Thread.Sleep(BACKUP_WAIT);
                BaseDB<BackupDB>.Instance.DoBackupNow(strBackupPath, strFilePref);
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
                DB.RestartDb = true;
            }
        }
        #endregion BaseDBMessage
    }
}
