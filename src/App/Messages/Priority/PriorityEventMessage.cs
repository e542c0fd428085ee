/*
 * Wraps an event's sender, its EventArgs and a MessageCategory as a message. The constructor
 * derives the Priority from the category. The getters and ToString expose the stored values
 * unchanged.
 */
using Brarenix.Musketeer.Server.Messages;
using System;

namespace App.Messages.Priority
{
    internal sealed class PriorityEventMessage : BaseMessage
    {
        private readonly object senderMessage;
        private readonly EventArgs erwEvntArgsMessage;
        private readonly MessageCategory processType;
        public object GetSource() => senderMessage;
        public EventArgs GetEventArgs() => erwEvntArgsMessage;
        public MessageCategory GetCategory() => processType;

        public PriorityEventMessage(object sender, EventArgs erwEvntArgs, MessageCategory type)
        {
            senderMessage = sender;
            erwEvntArgsMessage = erwEvntArgs;
            processType = type;
            // Database backup, reindex and restore, the update categories, collector-address
            // change and keypad-mode change get priority 10. The antipassback categories and
            // manual reader, input and output get 100. Any other category leaves Priority as the
            // base class set it. For example, InputManual gives 100 and BackupDB gives 10.
            switch (type)
            {
                case MessageCategory.BackupDB:
                case MessageCategory.ReIndexFunctionalDB:
                case MessageCategory.RestoreFunctionalDB:
                case MessageCategory.UpdateFtpFtpVersion:
                case MessageCategory.UpdateLicenseServerLicenseKey:
                case MessageCategory.UpdateServer:
                case MessageCategory.ChangeCollectorAddress:
                case MessageCategory.ChangeKeypadOnMode:
                    Priority = 10;
                    break;
                case MessageCategory.AntipassbackCapacity:
                case MessageCategory.AntipassbackForgive:
                case MessageCategory.AntipassbackReset:
                case MessageCategory.AntipassbackSet:
                case MessageCategory.ReaderManual:
                case MessageCategory.InputManual:
                case MessageCategory.OutputManual:
                    Priority = 100;
                    break;
            }
        }
        /// <summary>
        /// The result is in the form "PriorityEventMessage BackupDB".
        /// </summary>
        public override string ToString() => GetType().Name + " " + GetCategory();
    }
}
