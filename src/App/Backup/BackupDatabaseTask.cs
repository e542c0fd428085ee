/*
 * When feature toggle 1276 is on, this task points the DATABASE entry in the ini file at the given
 * file and saves it. It then closes the open reader and calls BackupDB.DoCopyDB with the old and
 * the new paths. The ini change and the copy run inside one try block, so a failure at either step
 * reaches the rollback below.
 */
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;
using System;

namespace App.Backup
{
    internal sealed class BackupDatabaseTask : ScheduledTask
    {
        private readonly string backupFile;
        public BackupDatabaseTask(string file)
        {
            Id = eDataBaseAction.RestoreDBTable;
            backupFile = file;
        }
        internal override void Execute()
        {
            if (FeatureToggles.IsEnabled(1276))
            {
                // This stays null until the current path is read, which lets the catch tell
                // whether there is a path to write back.
                string dbFilePath = null;
                try
                {
                    RILCommonDebug.DBG("Restoring functional DB", false, "RestoreDbTable", "Execute", 27);
                    dbFilePath = IniFile.GetValue("DATABASE", "FilePath");
                    // The ini file is changed and saved before the copy, so a failed copy must
                    // undo it in the catch.
                    IniFile.SetValue("DATABASE", backupFile);
                    IniFile.SaveIniFile();
                    // The reader is closed before the copy starts.
                    DB.CloseReader();
                    BackupDB.Instance.DoCopyDB(dbFilePath, backupFile);
                }
                catch (Exception e)
                {
                    // Any failure is logged, the saved path is set back to the current file if
                    // it was read, and the database is flagged for restart.
                    RILCommonDebug.ErrorLog(e, true, "RestoreDbTable", "Execute", 37);
                    if (dbFilePath != null)
                    {
                        IniFile.SetValue("DATABASE", dbFilePath);
                        IniFile.SaveIniFile();
                    }
                    DB.RestartDb = true;
                }
            }
        }
    }
}
