/*
 * Wraps a raised event as a message, holding its sender, its EventArgs and an EventKind key.
 * Equality and the text form both depend only on the key.
 */
using Brarenix.Musketeer.Server.Messages;
using System;

namespace App.Messages.Events
{
    internal sealed class EventMessage : BaseMessage
    {
        private readonly object Sender;
        private readonly EventArgs ErwEvntArgs;
        private readonly EventKind Type;
        internal object GetSource() => Sender;
        internal EventArgs GetEventArgs() => ErwEvntArgs;
        internal EventKind GetKey() => Type;
        /// <summary>
        /// The result is the type name followed by the key, in the form "EventMessage
        /// &lt;kind&gt;".
        /// </summary>
        public override string ToString() => GetType().Name + " " + GetKey();

        public override bool Equals(object obj)
        {
            EventMessage rhs = obj as EventMessage;
            // The as cast turns a null or a non-EventMessage into null, so either case returns
            // false. Two messages of the same kind are equal even when their senders or arguments
            // differ.
            if (rhs == null || (rhs.GetKey() != GetKey()))
            {
                return false;
            }
            return true;
        }
    }
}
