/*
 * Wraps a database action request as a server message. The sender, event args and action kind are
 * fixed at construction, and the constructor derives the inherited Priority from the kind. Getters
 * expose the three values, and ToString joins the type name, a looked-up string and the kind for
 * logs.
 */
using System;
using Brarenix.Musketeer.Server.Messages;
using Brarenix.Musketeer.Shared.RILShared;

namespace DatabaseActionMessages
{
    internal sealed class DatabaseActionMessage : Brarenix.Musketeer.Server.Messages.BaseMessage
    {
        
        /// <summary>
        /// Stored as passed with no null check, so callers reading GetSender or GetEventArgs must
        /// allow for null.
        /// </summary>
        private readonly object _sender;
        
        private readonly System.EventArgs _eventArgs;
        
        private readonly DeviceCodes.DatabaseActionKind _actionKind;
        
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
        internal DeviceCodes.DatabaseActionKind GetActionKind()
        {
            return this._actionKind;
        }

        internal DatabaseActionMessage
        (
            System.Object sender,
            System.EventArgs eventArgs,
            DeviceCodes.DatabaseActionKind actionKind
        )
        {
            this._sender = sender;
            this._eventArgs = eventArgs;
            this._actionKind = actionKind;
            // Maps the kind to one of three Priority values: EventArgs gives 10, the device and
            // configuration queues below give 100, and the update, watchdog, duress and logoff
            // kinds give 300. Any kind not listed leaves Priority as the base class set it, so a
            // new enum value needs a case here to get one of these levels.
            switch (this._actionKind)
            {
                case DeviceCodes.DatabaseActionKind.EventArgs:
                    this.Priority = 10;
                    break;
                case DeviceCodes.DatabaseActionKind.DemoQueue:
                case DeviceCodes.DatabaseActionKind.EntityQueue:
                case DeviceCodes.DatabaseActionKind.ConfigChangedQueue:
                case DeviceCodes.DatabaseActionKind.UpdateAntipassbackState:
                case DeviceCodes.DatabaseActionKind.ConfigMessageQueue:
                case DeviceCodes.DatabaseActionKind.SequencePackageAppliedConfigDevices:
                case DeviceCodes.DatabaseActionKind.InterlockGroupList:
                case DeviceCodes.DatabaseActionKind.LinksQueue:
                case DeviceCodes.DatabaseActionKind.PanalQueue:
                case DeviceCodes.DatabaseActionKind.PanelSchedulesQueue:
                case DeviceCodes.DatabaseActionKind.Turnstile:
                case DeviceCodes.DatabaseActionKind.IntegrationDriverQueue:
                case DeviceCodes.DatabaseActionKind.SpectrapassQueue:
                case DeviceCodes.DatabaseActionKind.ElevatorFloorsQueue:
                case DeviceCodes.DatabaseActionKind.SmtpExchangeServerQueue:
                case DeviceCodes.DatabaseActionKind.MaxLoadDoorQueue:
                case DeviceCodes.DatabaseActionKind.MaxLoadMapQueue:
                case DeviceCodes.DatabaseActionKind.ELevatorSettingsQueue:
                case DeviceCodes.DatabaseActionKind.ReaderQueue:
                case DeviceCodes.DatabaseActionKind.DoorQueue:
                case DeviceCodes.DatabaseActionKind.OutputQueue:
                    // For example, a message built with ReaderQueue falls through the shared
                    // labels to this line and ends with Priority 100.
                    this.Priority = 100;
                    break;
                case DeviceCodes.DatabaseActionKind.DBUpdateQueue:
                case DeviceCodes.DatabaseActionKind.WatchDogMessage:
                case DeviceCodes.DatabaseActionKind.DuressQueue:
                case DeviceCodes.DatabaseActionKind.LogoffQueue:
                    this.Priority = 300;
                    break;
            }
        }
        
        public override string ToString()
        {
            // Example: an action message for DoorQueue prints as DatabaseActionMessage, then the
            // looked-up string, then DoorQueue, since a named enum value formats by its name.
            return base.GetType().Name + Resources.CryptoHelper.LookupString(3388) + this.GetActionKind();
        }
    }
}
