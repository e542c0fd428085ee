/*
 * Base for database jobs. Subclasses set dbaAction in their constructors and override Run, which
 * does nothing here. Action and ToString expose that kind, and RunTime returns the date given to
 * the second constructor.
 */
using System;

namespace Brarenix.Musketeer.Server.Messages
{
    internal abstract class BaseDbMessage
    {
        #region C'tor
        protected BaseDbMessage() { }
        protected BaseDbMessage(DateTime date)
        {
            dRun = date;
        }
        #endregion // C'tor

        #region Properties
        public DateTime RunTime => dRun;
        internal Brarenix.Musketeer.Shared.ACEntities.eDataBaseAction Action => dbaAction;
        #endregion // Properties

        #region BaseMessage
        internal virtual void Run() { }
        /// <summary>
        /// Gives, for example, "ShrinkDBMessage Shrinking".
        /// </summary>
        public override string ToString(){ return GetType().Name + " " + Action;}
        #endregion // BaseMessage

        #region Data
        protected Brarenix.Musketeer.Shared.ACEntities.eDataBaseAction dbaAction;
        /// <summary>
        /// Stays at zero ticks, DateTime's minimum value, when the parameterless constructor is
        /// used.
        /// </summary>
        private readonly DateTime dRun = new DateTime(0);
        #endregion // Data
    }
}
