/*
 * Carries the outcome of an export against a named database as read-only flags, set only in the
 * constructor, which passes 0 to the EntityEventArgs base.
 */
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;

namespace Brarenix.Musketeer.Server
{
    internal sealed class ExportEventArgs : EntityEventArgs
    {
        internal ExportEventArgs(string dbname, bool denied, bool granted, bool recorded) : base(0)
        {
            this.DBName = dbname;
            this.Denied = denied;
            this.Granted = granted;
            this.Recorded = recorded;
        }

        internal string DBName { get; private set; }
        internal bool Denied { get; private set; }
        internal bool Granted { get; private set; }
        internal bool Recorded { get; private set; }
    }
}
