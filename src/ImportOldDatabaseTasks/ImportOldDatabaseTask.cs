/*
 * Imports an old-format database from a path with a password, relaying progress from the shared
 * BackupDB instance to an event dispatcher while the import runs. Execute subscribes a handler to
 * ImportOldDBStatus, runs the import and unsubscribes in a finally block. When
 * CryptoHelper.IsEnabled reports its flag, Execute returns before subscribing.
 */
using System;
using DatabaseTasks;
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;
using System.Data.OleDb;

namespace ImportOldDatabaseTasks
{
    internal sealed class ImportOldDatabaseTask : DatabaseTasks.BackupSession
    {
        private readonly string _dbPath;
        private readonly string _password;
        private readonly xnUEcawoL1LDySEtoG.EventDispatcher _dispatcher;

        public ImportOldDatabaseTask(string dbPath, string password, xnUEcawoL1LDySEtoG.EventDispatcher svc) {
            _dbPath = dbPath;
            _password = password;
            dbaAction = eDataBaseAction.ImportDbOldFormat;
            _dispatcher = svc;
        }
        internal override void Execute()
        {
			if (Resources.CryptoHelper.IsEnabled(1252)) return;

            try
            {
				try
				{
					RILCommonDebug.DBG(Resources.CryptoHelper.LookupString(92240)+_dbPath, false, Resources.CryptoHelper.LookupString(91096), Resources.CryptoHelper.LookupString(92272), 32);
					BaseDB<BackupDB>.Instance.ImportOldDBStatus += DB_ImportOldDBStatus;

					BaseDB<BackupDB>.Instance.DoImportEarlierDBAS525(_dbPath, _password);
				}
				catch (Exception ex)
				{
					RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(91096), Resources.CryptoHelper.LookupString(92272), 39);
					ServerDatabase.RestartDb = true;
				}
			}
			finally
			{
				// Runs even after a failure, so the handler is detached from the shared instance
				// and repeated imports do not pile up handlers that each report the same status.
				BaseDB<BackupDB>.Instance.ImportOldDBStatus -= DB_ImportOldDBStatus;
			}
		}

        void DB_ImportOldDBStatus(object sender, Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.ImportOldDBArgs e)
        {
            try
            {
                // Dispatcher exceptions are logged here and kept from flowing back into the import
                // that raised the event.
                _dispatcher.FireImportOldDBStatus(e);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(92420), Resources.CryptoHelper.LookupString(92272), 56);
            }
        }
    }
}
