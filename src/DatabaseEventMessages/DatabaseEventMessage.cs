/*
 * Carries a database event as a server message. The sender, event args and event kind are fixed at
 * construction and read back through getters. ToString adds the kind to the type name, and Equals
 * treats two messages as equal when their kinds match.
 */
using System;
using Brarenix.Musketeer.Server.Messages;
using Brarenix.Musketeer.Shared.RILShared;

namespace DatabaseEventMessages
{
    internal sealed class DatabaseEventMessage : Brarenix.Musketeer.Server.Messages.BaseMessage
    {
        
        private readonly object _sender;
        
        private readonly System.EventArgs _eventArgs;
        
        private readonly PanelEventCodes.DatabaseEventKind _eventKind;
        
        [System.Runtime.
        CompilerServices.SpecialName
        ]
        internal object GetSender()
        {
            return this._sender;
        }
        
        [System.Runtime.
        CompilerServices.SpecialName
        ]
        internal System.EventArgs GetEventArgs()
        {
            return this._eventArgs;
        }
        
        [System.Runtime.
        CompilerServices.SpecialName
        ]
        internal PanelEventCodes.DatabaseEventKind GetEventKind()
        {
            return this._eventKind;
        }
        
        public override string ToString()
        {
            return base.GetType().Name + Resources.CryptoHelper.LookupString(3388) + this.GetEventKind();
        }
        
        public override bool Equals(object obj)
        {
            DatabaseEventMessage other = obj as DatabaseEventMessage;
            // Only the kind is compared, so two messages from different senders or with different
            // args are equal. Anything that is not a DatabaseEventMessage, including null, is
            // unequal.
            if (other == null || !(other.GetEventKind() == this.GetEventKind()))
            {
                return false;
            }
            return true;
        }
    }
}
