/*
 * Wraps a payload, its event args and a generic event kind as a BaseMessage. The constructor
 * chooses the message's Priority from the kind. ToString prints the type name, a looked-up string
 * and the kind.
 */
using System;
using Brarenix.Musketeer.Server.Messages;

namespace Notifications
{
    internal sealed class NotificationMessage : BaseMessage
    {
        private readonly object _payload;
        private readonly EventArgs _eventArgs;
        private readonly StatusCodes.GenericEventKind _kind;

        public object GetPayload()
        {
            return _payload;
        }

        public EventArgs GetEventArgs()
        {
            return _eventArgs;
        }

        public StatusCodes.GenericEventKind GetKind()
        {
            return _kind;
        }

        public NotificationMessage(object payload, EventArgs eventArgs, StatusCodes.GenericEventKind kind)
        {
            _payload = payload;
            _eventArgs = eventArgs;
            _kind = kind;
            // Kinds 2, 4, 7, 8, 9, 12, 13 and 14 get Priority 10, and kinds 0, 1, 3, 5, 6, 10 and
            // 11 get 100; for example, kind 9 gives 10. Any other kind matches no case, so
            // Priority keeps whatever BaseMessage gave it.
            switch (kind)
            {
                case (StatusCodes.GenericEventKind)2:
                case (StatusCodes.GenericEventKind)4:
                case (StatusCodes.GenericEventKind)7:
                case (StatusCodes.GenericEventKind)8:
                case (StatusCodes.GenericEventKind)9:
                case (StatusCodes.GenericEventKind)12:
                case (StatusCodes.GenericEventKind)13:
                case (StatusCodes.GenericEventKind)14:
                    Priority = 10;
                    break;
                case (StatusCodes.GenericEventKind)0:
                case (StatusCodes.GenericEventKind)1:
                case (StatusCodes.GenericEventKind)3:
                case (StatusCodes.GenericEventKind)5:
                case (StatusCodes.GenericEventKind)6:
                case (StatusCodes.GenericEventKind)10:
                case (StatusCodes.GenericEventKind)11:
                    Priority = 100;
                    break;
            }
        }

        /// <summary>
        /// The kind prints through enum ToString, so a value without a name prints as its number.
        /// </summary>
        public override string ToString()
        {
            return GetType().Name + Resources.CryptoHelper.LookupString(3388) + GetKind();
        }
    }
}
