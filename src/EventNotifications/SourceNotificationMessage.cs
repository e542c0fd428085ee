/*
 * Message that returns a source payload, its event args and an event code through getters, and
 * prints its type name, a looked-up string and that code.
 */
using System;
using Brarenix.Musketeer.Server.Messages;

namespace EventNotifications
{
    internal sealed class SourceNotificationMessage : BaseMessage
    {
        private readonly object _sourcePayload;
        private readonly EventArgs _sourceEventArgs;
        private readonly EventCodes.EventCode _sourceKind;

        public object GetSourcePayload()
        {
            return _sourcePayload;
        }

        public EventArgs GetSourceEventArgs()
        {
            return _sourceEventArgs;
        }

        public EventCodes.EventCode GetSourceKind()
        {
            return _sourceKind;
        }

        /// <summary>
        /// The code is appended through enum ToString, so a value with no name prints as its
        /// number.
        /// </summary>
        public override string ToString()
        {
            return GetType().Name + Resources.CryptoHelper.LookupString(3388) + GetSourceKind();
        }
    }
}
