/*
 * Clears the whole database through the shared BackupDB instance, then runs MinorUpgradeDB and
 * LicenseReaderUpdatedPanelStatus on it in that order. Any exception from the three calls is
 * logged and turns into a restart request through ServerDatabase.RestartDb instead of leaving
 * Execute.
 */
using System;
using DatabaseTasks;
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;
using System.Data.OleDb;

namespace ClearDatabaseTasks
{
    /// <summary>
    /// Runs a full clear of the database; the base class holds the action kind in dbaAction, set
    /// here to ClearNow.
    /// </summary>
    internal sealed class ClearDatabaseTask : DatabaseTasks.BackupSession
    {
        public ClearDatabaseTask() {
            dbaAction = eDataBaseAction.ClearNow;
        }

        internal override void Execute()
        {
            try
            {
                RILCommonDebug.DBG(Resources.CryptoHelper.LookupString(86980), false, Resources.CryptoHelper.LookupString(91096), Resources.CryptoHelper.LookupString(91248), 25);

                BaseDB<BackupDB>.Instance.DoClearNow();

                // Runs only when DoClearNow returned normally; if the clear throws, neither this
                // nor the panel status update happens.
                BaseDB<BackupDB>.Instance.MinorUpgradeDB(null);

                BaseDB<BackupDB>.Instance.LicenseReaderUpdatedPanelStatus();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(91096), Resources.CryptoHelper.LookupString(91248), 33);
                ServerDatabase.RestartDb = true;
            }
        }
    }
}
