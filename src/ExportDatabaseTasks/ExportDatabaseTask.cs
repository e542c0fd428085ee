/*
 * Exports the database to a file through the shared BackupDB instance. It passes a connection
 * string built from the target path, along with the path itself and three option flags fixed at
 * construction. A failure is logged and raises the restart request instead of escaping Execute.
 */
using System;
using DatabaseTasks;
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;
using System.Data.OleDb;

namespace ExportDatabaseTasks
{
    internal sealed class ExportDatabaseTask : DatabaseTasks.BackupSession
    {
        private readonly
            string _summaryFile;
        private readonly bool _activeTimeZones;
        private readonly bool _otisExtensions;
        private readonly bool _brarenixDbOnly;

        public ExportDatabaseTask(string summaryFile, bool activeTimeZones, bool otisExtensions, bool brarenixDbOnly) {
            dbaAction = eDataBaseAction.Exporting;
            _summaryFile = summaryFile;
            _activeTimeZones = activeTimeZones;
            _otisExtensions = otisExtensions;
            _brarenixDbOnly = brarenixDbOnly;
        }
        internal override void Execute()
        {
            try
            {
                RILCommonDebug.DBG(Resources.CryptoHelper.LookupString(91720), false, Resources.CryptoHelper.LookupString(91096), Resources.CryptoHelper.LookupString(91742), 32);

                // The connection string is derived from _summaryFile at run time, so both the
                // connection and the export target come from that one path. The three flags reach
                // DoExportNow unchanged.
                BaseDB<BackupDB>.Instance.DoExportNow( ServerDatabase.GetConnectionString(_summaryFile), _summaryFile, _activeTimeZones, _otisExtensions, _brarenixDbOnly);
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(91096), Resources.CryptoHelper.LookupString(91742), 37);
				ServerDatabase.RestartDb = true;
			}
		}
    }
}
