/*
 * Imports a database from a path through the shared BackupDB instance, with two flags choosing
 * whether only configuration is taken and whether events are imported. Execute ends by requesting
 * a database restart whether the import returns or throws.
 */
using System;
using DatabaseTasks;
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;
using System.Data.OleDb;

namespace ImportDatabaseTasks
{
    internal sealed class ImportDatabaseTask : DatabaseTasks.BackupSession
    {
        private readonly
            string _path;
        private readonly bool _rossConfigOnly;
        private readonly bool _importEvents;

        public ImportDatabaseTask(string sPath, bool rossConfigOnly, bool imprtEvnts) {
            _path = sPath;
            _rossConfigOnly = rossConfigOnly;
            _importEvents = imprtEvnts;
            dbaAction = eDataBaseAction.ImportDb;
        }
        internal override void Execute()
        {
            try
            {
                RILCommonDebug.DBG(Resources.CryptoHelper.LookupString(91884)+_path, false, Resources.CryptoHelper.LookupString(91096), Resources.CryptoHelper.LookupString(91902), 30);

                BaseDB<BackupDB>.Instance.DoImportNow(_path, _rossConfigOnly, _importEvents);

                // Set on success too, not only in the catch: after an import a restart is
                // requested either way, and the failure path just logs first.
                ServerDatabase.RestartDb = true;
            }
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(91096), Resources.CryptoHelper.LookupString(91902), 37);
				ServerDatabase.RestartDb = true;
			}
		}
    }
}
