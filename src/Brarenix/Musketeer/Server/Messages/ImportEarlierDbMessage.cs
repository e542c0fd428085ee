/*
 * Job for importing an earlier database. It stores the source path and photo folder and tags
 * itself ImportingEarlierDB. Run passes both to the BackupDB singleton's import method, logging
 * failures and requesting a restart.
 */
using System;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;

namespace Brarenix.Musketeer.Server.Messages
{
    internal sealed class ImportEarlierDbMessage : BaseDbMessage
    {
        #region C'tor / D'tor
        public ImportEarlierDbMessage(string path, string photofolder)
        {
            strPath = path;
            strPhotoFolder = photofolder;
            dbaAction = eDataBaseAction.ImportingEarlierDB;
        }
        #endregion // C'tor / D'tor

        #region Data
        readonly string strPath;
        readonly string strPhotoFolder;
        #endregion // Data

        #region BaseDBMessage
        internal override void Run()
        {
            try
            {
                RILCommonDebug.DBG("Import Earlier DB " + strPath);
                // Unlike ImportDbMessage, a successful run here leaves DB.RestartDb unchanged;
                // only a failure requests a restart.
                BaseDB<BackupDB>.Instance.DoImportEarlierDBAxTraxNG(strPath, strPhotoFolder);
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
                DB.RestartDb = true;
            }
        }
        #endregion // BaseDBMessage
    }
}
