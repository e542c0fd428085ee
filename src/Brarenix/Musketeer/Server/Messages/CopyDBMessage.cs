/*
 * Switches the configured common schema to a new database name and copies the current database
 * into it. Run reads the current name, saves the new one to the settings file, renews the
 * connection strings, then calls DoCopyDB. On failure it writes the earlier name back, saves it
 * and requests a restart.
 */
using System;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;

namespace Brarenix.Musketeer.Server.Messages
{
    internal sealed class CopyDBMessage : BaseDbMessage
    {
        #region C'tor / D'tor
        public CopyDBMessage(string newdb)
        {
            dbaAction = eDataBaseAction.Copying;
            _newdb = newdb;
        }
        #endregion // C'tor / D'tor

        #region BaseDBMessage
        internal override void Run()
        {
            // Declared outside the try so the catch can tell whether the old name was read. If
            // GetValueOrDefault throws, it stays null and no rollback is written.
            string current = null;
            try
            {
                RILCommonDebug.DBG("CopyDB");
                // When the key is absent the default name is used, and that default is also what a
                // failed copy restores.
                current = ConfigCache.SettingsStore.GetValueOrDefault("CommonSchemaName", "AxTrax1");
                // The ini file is saved and the connection strings renewed before the copy. If
                // DoCopyDB fails, the settings are set back to the current database.
                ConfigCache.SettingsStore.SetValue("CommonSchemaName", _newdb);
                ConfigCache.SettingsStore.SaveFile();
                DB.RenewConnectionStrings();
                BaseDB<BackupDB>.Instance.DoCopyDB(current, _newdb);
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
                if (current != null)
                {
                    ConfigCache.SettingsStore.SetValue("CommonSchemaName", current);
                    ConfigCache.SettingsStore.SaveFile();
                }
                DB.RestartDb = true;
            }
        }
        #endregion // BaseDBMessage

        #region Private data
        private readonly string _newdb;
        #endregion Private data
    }
}
