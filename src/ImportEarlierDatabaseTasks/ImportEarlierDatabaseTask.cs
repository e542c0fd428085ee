/*
 * Imports an earlier-format database from a source path into a destination path through the shared
 * BackupDB instance, logging and requesting a restart on failure.
 */
using System;
using DatabaseTasks;
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;
using System.Data.OleDb;

namespace ImportEarlierDatabaseTasks
{
    internal sealed class ImportEarlierDatabaseTask : DatabaseTasks.BackupSession
    {
        private readonly string _sourcePath;
        private readonly string _destPath;

        public ImportEarlierDatabaseTask(String sPath, String _destPath) {
            _sourcePath = sPath;
            // The parameter has the same name as the field, so this. is what makes the assignment
            // reach the field; without it the field would stay null.
            this._destPath = _destPath;
            dbaAction = eDataBaseAction.ImportDbEx;
        }
        internal override void Execute()
        {
            try
            {
				RILCommonDebug.DBG(Resources.CryptoHelper.LookupString(92044)+_sourcePath, false, Resources.CryptoHelper.LookupString(91096), Resources.CryptoHelper.LookupString(92084), 28);

				BaseDB<BackupDB>.Instance.DoImportEarlierDBAxTraxNG(_sourcePath, _destPath);
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(91096), Resources.CryptoHelper.LookupString(92084), 34);
				ServerDatabase.RestartDb = true;
			}
		}
    }
}
