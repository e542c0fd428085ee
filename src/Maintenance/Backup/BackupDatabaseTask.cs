/*
 * Runs a database backup as a queued task. The constructor stores the database name and backup
 * path, and records Backup or Restore in the inherited dbaAction field. Execute logs the start,
 * waits thirty seconds, then passes the name and path to BackupDB.Instance.DoBackupNow. Any
 * exception is logged and sets DB.RestartDb to true.
 */
using System;
using System.ComponentModel;
using System.Threading;
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;
using aBNSBLZo6NV1kQRoQa;
using adRiJK5GPiGP4n8FGu2;

namespace Maintenance.Backup
{
    [LicenseProvider(typeof (LicenseKeyProvider))]
    internal sealed class BackupDatabaseTask : DatabaseTask
    {
        private readonly string _databaseName;
        private readonly string _backupPath;

        public BackupDatabaseTask(string databaseName, bool isBackup, string backupPath)
        {
            _databaseName = databaseName;
            _backupPath = backupPath;
            // A false isBackup selects eDataBaseAction.Restore.
            dbaAction = isBackup ? eDataBaseAction.Backup : eDataBaseAction.Restore;
        }

        private const int StartDelayMilliseconds = 30000;

        internal override void Execute()
        {
            try
            {
                RILCommonDebug.DBG(Resources.CryptoHelper.LookupString(96896) + _databaseName, false,
                    Resources.CryptoHelper.LookupString(96914), Resources.CryptoHelper.LookupString(96924),
                    34);

                // Blocks the calling thread for 30 000 ms before the backup call.
                Thread.Sleep(StartDelayMilliseconds);
                BackupDB.Instance.DoBackupNow(_databaseName, _backupPath);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(96914),
                    Resources.CryptoHelper.LookupString(96924), 40);
                // This is reached on a failure in the log call, the wait or the backup.
                DB.RestartDb = true;
            }
        }
    }
}
