/*
 * Deletes panel events and messages through the shared BackupDB instance in one of two modes
 * chosen at construction. A failure is logged and raises the restart request. A set
 * CryptoHelper.IsEnabled flag makes Execute return without doing anything.
 */
using System;
using DatabaseTasks;
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;
using System.Data.OleDb;

namespace PanelEventsTasks
{
    internal sealed class PanelEventsCleanupTask : DatabaseTasks.BackupSession
    {
        private readonly DateTime _olderThanDate;
        private readonly string _origin;
        private readonly bool _isDeleteJustOne;

        public PanelEventsCleanupTask(DateTime olderThanDate, string origin, bool isDeleteJustOne) {
            dbaAction = eDataBaseAction.PanelsEventsAndMessagesDb;
            _olderThanDate = olderThanDate;
            _origin = origin;
            _isDeleteJustOne = isDeleteJustOne;
        }

        internal override void Execute()

        {
			if(Resources.CryptoHelper.IsEnabled(1244)) return;

			try
			{
				RILCommonDebug.DBG(Resources.CryptoHelper.LookupString(91388), false, Resources.CryptoHelper.LookupString(91096), Resources.CryptoHelper.LookupString(91414), 30);

                // With _isDeleteJustOne set, LimitPanelEventsAndMessages runs and the date and
                // origin are ignored. Otherwise ClearPanelEventsAndMessages receives both
                // _olderThanDate and _origin.
                if (_isDeleteJustOne)
                    BaseDB<BackupDB>.Instance.LimitPanelEventsAndMessages();
                else
                    BaseDB<BackupDB>.Instance.ClearPanelEventsAndMessages(_olderThanDate,_origin);
            }
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(91096), Resources.CryptoHelper.LookupString(91414), 42);
				ServerDatabase.RestartDb = true;
			}
		}
    }
}
