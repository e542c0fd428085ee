using System;
using DatabaseTasks;
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;
using System.Data.OleDb;

namespace CopyDatabaseTasks
{
    /// <summary>
    /// Copies the current database to _summaryFile and repoints the stored database path at the
    /// copy.
    /// </summary>
    internal sealed class CopyDatabaseTask : DatabaseTasks.BackupSession
    {
        private readonly string _summaryFile;

        public CopyDatabaseTask(string SummaryFile) {
            dbaAction = eDataBaseAction.BackupLog;
            _summaryFile = SummaryFile;
        }
        internal override void Execute()
        {
            // Flag 1248 turns the whole task into a no-op.
            if(Resources.CryptoHelper.IsEnabled(1248)) return;

            String currentDBpath = null;
			try
            {
                RILCommonDebug.DBG(Resources.CryptoHelper.LookupString(91566), false, Resources.CryptoHelper.LookupString(91096), Resources.CryptoHelper.LookupString(91582), 26);

                // The current path must be read before it is overwritten below, since it is the
                // copy source.
                currentDBpath = ConfigCache.SettingsStore.GetValueOrDefault(Resources.CryptoHelper.LookupString(16998), Resources.CryptoHelper.LookupString(17018));

                // The setting is changed and saved before the copy runs; if the copy fails the
                // saved path is set back to the previous file.
                ConfigCache.SettingsStore.SetValue(Resources.CryptoHelper.LookupString(16998), _summaryFile);

                ConfigCache.SettingsStore.SaveFile();
				Brarenix.Musketeer.Server.ServerDatabase.RenewConnectionStrings();

				BaseDB<BackupDB>.Instance.DoCopyDB(currentDBpath, _summaryFile);
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(91096), Resources.CryptoHelper.LookupString(91582), 36);
				// A failure at any step logs, restores the previous saved path if it was read,
				// and requests a restart.
				if (currentDBpath != null)
				{
					ConfigCache.SettingsStore.SetValue(Resources.CryptoHelper.LookupString(16998), currentDBpath);
					ConfigCache.SettingsStore.SaveFile();
				}
				ServerDatabase.RestartDb = true;
			}
		}
    }
}
