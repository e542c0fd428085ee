/*
 * Turns events raised with a sender and an event-args object into notification messages for the
 * panel event handler. Each relay method builds a new SourceNotificationMessage from three things:
 * its sender, its args object passed on unchanged, and one fixed EventCode member. It then hands
 * that message to PostMessage of the same class. The relays keep no state of their own and need no
 * call order. Within this part, the EventCode member each one picks is the only thing that tells
 * the resulting messages apart, apart from the runtime args type. An exception thrown while
 * building or posting a message is caught in the same method and passed to RILCommonDebug.ErrorLog
 * with two looked-up strings and an integer literal.
 */
using System;
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;
using EventCodes;
using EventNotifications;
using Resources;
using Musketeer.Events;

namespace PanelEvents
{
    sealed partial class PanelEventHandler
    {
        /// <summary>
        /// Every relay in this part repeats this catch shape. The first LookupString key differs
        /// per method, the second key, 70620, is the same in all of them, and the trailing integer
        /// literal is also distinct per method. So the arguments given to ErrorLog vary from relay
        /// to relay even though the logging call looks the same.
        /// </summary>
        private void RelayReadersUpdated(object s, EntityEventArgs e)
        {
            try { PostMessage(new SourceNotificationMessage(s, e, EventCode.EntityEvent7)); }
            catch (Exception exc) { RILCommonDebug.ErrorLog(exc, true, CryptoHelper.LookupString(71042), CryptoHelper.LookupString(70620), 126); }
        }
        /// <summary>
        /// Same construction as RelayReadersUpdated; only EventCode.EntityEvent8 differs. Changing
        /// the code here changes the event code carried by the message and nothing else in this
        /// method.
        /// </summary>
        private void RelayOutputsUpdated(object s, EntityEventArgs e)
        {
            try { PostMessage(new SourceNotificationMessage(s, e, EventCode.EntityEvent8)); }
            catch (Exception exc) { RILCommonDebug.ErrorLog(exc, true, CryptoHelper.LookupString(71080), CryptoHelper.LookupString(70620), 138); }
        }
        private void RelayCamerasUpdated(object s, EntityEventArgs e) {
            try { PostMessage(new SourceNotificationMessage(s, e, EventCode.EntityEvent9));
            }
            catch (Exception exc) { RILCommonDebug.ErrorLog(exc, true, CryptoHelper.LookupString(71118), CryptoHelper.LookupString(70620), 150); }
        }
        /// <summary>
        /// Uses EntityEvent10. The message takes the sender and args as received, so any null
        /// sender or args reaches the SourceNotificationMessage constructor as is.
        /// </summary>
        private void RelayDownloadInserted(object s, EntityEventArgs e)
        {
            try { PostMessage(new SourceNotificationMessage(s, e, EventCode.EntityEvent10));
            }
            catch (Exception exc) { RILCommonDebug.ErrorLog(exc, true, CryptoHelper.LookupString(71156), CryptoHelper.LookupString(70620), 162); }
        }
        private void RelayRequestUserStatus(object s, EntityEventArgs e)
        {
            try { PostMessage(new SourceNotificationMessage(s, e, EventCode.EntityEvent11));
            }
            catch (Exception exc) { RILCommonDebug.ErrorLog(exc, true, CryptoHelper.LookupString(1556), CryptoHelper.LookupString(70620), 174); }
        }
        /// <summary>
        /// The parameter is declared as plain EventArgs, so whatever EventArgs instance or subclass
        /// the raiser supplies is forwarded unchanged, tagged with GenericEvent39.
        /// </summary>
        private void RelayLanguageChanged(object s, EventArgs e)
        {
            try { PostMessage(new SourceNotificationMessage(s, e, EventCode.GenericEvent39));
            }
            catch (Exception exc) { RILCommonDebug.ErrorLog(exc, true, CryptoHelper.LookupString(71198), CryptoHelper.LookupString(70620), 186); }
        }
        /// <summary>
        /// Takes SystemEventArgs rather than EntityEventArgs and tags the message with
        /// SystemEvent40.
        /// </summary>
        private void RelayMessageInserted(object s, SystemEventArgs e)
        {
            try { PostMessage(new SourceNotificationMessage(s, e, EventCode.SystemEvent40)); }
            catch (Exception exc) { RILCommonDebug.ErrorLog(exc, true, CryptoHelper.LookupString(71238), CryptoHelper.LookupString(70620), 198); }
        }
        /// <summary>
        /// LinkChangedEventArgs is forwarded with LinkChanged41; any data it holds is left for the
        /// message's receiver to read.
        /// </summary>
        private void RelayLinkChanged(object s, LinkChangedEventArgs e)
        {
            try { PostMessage(new SourceNotificationMessage(s, e, EventCode.LinkChanged41)); }
            catch (Exception exc) { RILCommonDebug.ErrorLog(exc, true, CryptoHelper.LookupString(71278), CryptoHelper.LookupString(70620), 210); }
        }
        /// <summary>
        /// FullUploadEventArgs goes out with FullUpload42.
        /// </summary>
        private void RelayFullUploadInitialized(object s, FullUploadEventArgs e)
        {
            try { PostMessage(new SourceNotificationMessage(s, e, EventCode.FullUpload42)); }
            catch (Exception exc) { RILCommonDebug.ErrorLog(exc, true, CryptoHelper.LookupString(71310), CryptoHelper.LookupString(70620), 222); }
        }
        /// <summary>
        /// Both time relays work on time and date, but they differ in args and code. This one takes
        /// UpdateTimeDateEventArgs and posts TimeUpdate12, while RelayRequestTimeDate below takes
        /// EntityEventArgs and posts EntityEvent13.
        /// </summary>
        private void RelayUpdateTimeDate(object s, UpdateTimeDateEventArgs e)
        {
            try { PostMessage(new SourceNotificationMessage(s, e, EventCode.TimeUpdate12)); }
            catch (Exception exc) { RILCommonDebug.ErrorLog(exc, true, CryptoHelper.LookupString(71362), CryptoHelper.LookupString(70620), 234); }
        }
        private void RelayRequestTimeDate(object s, EntityEventArgs e)
        {
            try { PostMessage(new SourceNotificationMessage(s, e, EventCode.EntityEvent13));
            }
            catch (Exception exc) { RILCommonDebug.ErrorLog(exc, true, CryptoHelper.LookupString(71400), CryptoHelper.LookupString(70620), 246); }
        }
        /// <summary>
        /// Posts EntityEvent14 for the mass manual operation relay.
        /// </summary>
        private void RelayMassManualOperation(object s, EntityEventArgs e)
        {
            try { PostMessage(new SourceNotificationMessage(s, e, EventCode.EntityEvent14));
            }
            catch (Exception exc) { RILCommonDebug.ErrorLog(exc, true, CryptoHelper.LookupString(71440), CryptoHelper.LookupString(70620), 258); }
        }
        /// <summary>
        /// FirmwareUpdateEventArgs is forwarded with FirmwareUpdate15.
        /// </summary>
        private void RelayFirmwareUpdate(object s, FirmwareUpdateEventArgs e)
        {
            try { PostMessage(new SourceNotificationMessage(s, e, EventCode.FirmwareUpdate15));
            }
            catch (Exception exc) { RILCommonDebug.ErrorLog(exc, true, CryptoHelper.LookupString(71488), CryptoHelper.LookupString(70620), 270); }
        }
        /// <summary>
        /// RelayBackup, RelayImportOld and RelayImportEarlier all accept BackupEventArgs, so the
        /// args type alone does not separate them. Only Backup16, Backup35 and Backup36 do, and
        /// swapping those codes would mislabel the messages.
        /// </summary>
        private void RelayBackup(object s, BackupEventArgs e)
        {
            try { PostMessage(new SourceNotificationMessage(s, e, EventCode.Backup16));
            }
            catch (Exception exc) { RILCommonDebug.ErrorLog(exc, true, CryptoHelper.LookupString(71526), CryptoHelper.LookupString(70620), 282); }
        }
        private void RelayImportOld(object s, BackupEventArgs e)
        {
            try { PostMessage(new SourceNotificationMessage(s, e, EventCode.Backup35));
            }
            catch (Exception exc) { RILCommonDebug.ErrorLog(exc, true, CryptoHelper.LookupString(71548), CryptoHelper.LookupString(70620), 294); }
        }
        private void RelayImportEarlier(object s, BackupEventArgs e)
        {
            try { PostMessage(new SourceNotificationMessage(s, e, EventCode.Backup36));
            }
            catch (Exception exc) { RILCommonDebug.ErrorLog(exc, true, CryptoHelper.LookupString(71576), CryptoHelper.LookupString(70620), 306); }
        }
        /// <summary>
        /// Takes ImportEventArgs and posts Import17, unlike the two import relays above that take
        /// BackupEventArgs.
        /// </summary>
        private void RelayImport(object s, ImportEventArgs e)
        {
            try { PostMessage(new SourceNotificationMessage(s, e, EventCode.Import17)); }
            catch (Exception exc) { RILCommonDebug.ErrorLog(exc, true, CryptoHelper.LookupString(71612), CryptoHelper.LookupString(70620), 318); }
        }
        /// <summary>
        /// RelayClear posts EntityEvent18 with EntityEventArgs. RelayClearEvents below is a
        /// separate path, using ClearEventsEventArgs and ClearEvents24.
        /// </summary>
        private void RelayClear(object s, EntityEventArgs e)
        {
            try { PostMessage(new SourceNotificationMessage(s, e, EventCode.EntityEvent18));
            }
            catch (Exception exc) { RILCommonDebug.ErrorLog(exc, true, CryptoHelper.LookupString(71634), CryptoHelper.LookupString(70620), 330); }
        }
        private void RelayClearEvents(object s, ClearEventsEventArgs e)
        {
            try { PostMessage(new SourceNotificationMessage(s, e, EventCode.ClearEvents24));
            }
            catch (Exception exc) { RILCommonDebug.ErrorLog(exc, true, CryptoHelper.LookupString(71654), CryptoHelper.LookupString(70620), 342); }
        }
        /// <summary>
        /// RelayRestart and RelayShrink both take plain EventArgs. Only GenericEvent19 versus
        /// GenericEvent20 distinguishes their messages.
        /// </summary>
        private void RelayRestart(object s, EventArgs e)
        {
            try { PostMessage(new SourceNotificationMessage(s, e, EventCode.GenericEvent19)); }
            catch (Exception exc) { RILCommonDebug.ErrorLog(exc, true, CryptoHelper.LookupString(71686), CryptoHelper.LookupString(70620), 354); }
        }
        private void RelayShrink(object s, EventArgs e)
        {
            try { PostMessage(new SourceNotificationMessage(s, e, EventCode.GenericEvent20)); }
            catch (Exception exc) { RILCommonDebug.ErrorLog(exc, true, CryptoHelper.LookupString(71710), CryptoHelper.LookupString(70620), 366); }
        }
        /// <summary>
        /// DeviceEventArgs is forwarded under PayloadEvent21, the only relay here using a
        /// PayloadEvent code.
        /// </summary>
        private void RelayExportDatabase(object s, DeviceEventArgs e)
        {
            try { PostMessage(new SourceNotificationMessage(s, e, EventCode.PayloadEvent21));
            }
            catch (Exception exc) { RILCommonDebug.ErrorLog(exc, true, CryptoHelper.LookupString(71732), CryptoHelper.LookupString(70620), 378); }
        }
        /// <summary>
        /// CopyDBEventArgs goes out with CopyDb22.
        /// </summary>
        private void RelayCopyDb(object s, CopyDBEventArgs e)
        {
            try { PostMessage(new SourceNotificationMessage(s, e, EventCode.CopyDb22)); }
            catch (Exception exc) { RILCommonDebug.ErrorLog(exc, true, CryptoHelper.LookupString(71754), CryptoHelper.LookupString(70620), 390); }
        }
        /// <summary>
        /// Takes EntityEventArgs rather than BackupEventArgs even though it relays a backup update,
        /// and posts EntityEvent23.
        /// </summary>
        private void RelayBackupUpdated(object s, EntityEventArgs e)
        {
            try { PostMessage(new SourceNotificationMessage(s, e, EventCode.EntityEvent23)); }
            catch (Exception exc) { RILCommonDebug.ErrorLog(exc, true, CryptoHelper.LookupString(71776), CryptoHelper.LookupString(70620), 402); }
        }
        /// <summary>
        /// The three modem relays post EntityEvent25, EntityEvent26 and EntityEvent27 in the order
        /// initialize, connect, disconnect.
        /// </summary>
        private void RelayModemInitialize(object s, EntityEventArgs e)
        {
            try {
                PostMessage(new SourceNotificationMessage(s, e, EventCode.EntityEvent25)); }
            catch (Exception exc) { RILCommonDebug.ErrorLog(exc, true, CryptoHelper.LookupString(71812), CryptoHelper.LookupString(70620), 414); }
        }
        private void RelayModemConnect(object s, EntityEventArgs e)
        {
            try { PostMessage(new SourceNotificationMessage(s, e, EventCode.EntityEvent26)); }
            catch (Exception exc) { RILCommonDebug.ErrorLog(exc, true, CryptoHelper.LookupString(71852), CryptoHelper.LookupString(70620), 426); }
        }
        private void RelayModemDisconnect(object s, EntityEventArgs e)
        {
            try { PostMessage(new SourceNotificationMessage(s, e, EventCode.EntityEvent27)); }
            catch (Exception exc) { RILCommonDebug.ErrorLog(exc, true, CryptoHelper.LookupString(71886), CryptoHelper.LookupString(70620), 438); }
        }
        /// <summary>
        /// Alarm updates post EntityEvent29 and antipass updates below post EntityEvent30.
        /// </summary>
        private void RelayAlarmUpdated(object s, EntityEventArgs e)
        {
            try { PostMessage(new SourceNotificationMessage(s, e, EventCode.EntityEvent29));
            }
            catch (Exception exc) { RILCommonDebug.ErrorLog(exc, true, CryptoHelper.LookupString(71926), CryptoHelper.LookupString(70620), 450); }
        }
        private void RelayAntipassUpdated(object s, EntityEventArgs e)
        {
            try { PostMessage(new SourceNotificationMessage(s, e, EventCode.EntityEvent30));
            }
            catch (Exception exc) { RILCommonDebug.ErrorLog(exc, true, CryptoHelper.LookupString(71960), CryptoHelper.LookupString(70620), 462); }
        }
        /// <summary>
        /// Deleted posts EntityEvent32 while Inserted below posts EntityEvent31 and Updated posts
        /// EntityEvent33. The codes do not follow method order here, so match relays to codes by
        /// name when adding or moving them.
        /// </summary>
        private void RelayVitraxServerDeleted(object s, EntityEventArgs e)
        {
            try { PostMessage(new SourceNotificationMessage(s, e, EventCode.EntityEvent32));
            }
            catch (Exception exc) { RILCommonDebug.ErrorLog(exc, true, CryptoHelper.LookupString(72000), CryptoHelper.LookupString(70620), 474); }
        }
        private void RelayVitraxServerInserted(object s, EntityEventArgs e)
        {
            try { PostMessage(new SourceNotificationMessage(s, e, EventCode.EntityEvent31));
            }
            catch (Exception exc) { RILCommonDebug.ErrorLog(exc, true, CryptoHelper.LookupString(72048), CryptoHelper.LookupString(70620), 486); }
        }
        private void RelayVitraxServerUpdated(object s, EntityEventArgs e)
        {
            try { PostMessage(new SourceNotificationMessage(s, e, EventCode.EntityEvent33));
            }
            catch (Exception exc) { RILCommonDebug.ErrorLog(exc, true, CryptoHelper.LookupString(72098), CryptoHelper.LookupString(70620), 498); }
        }
        /// <summary>
        /// EntitiesChangedEventArgs is forwarded with EntitiesChanged34.
        /// </summary>
        private void RelayEntitiesChanged(object s, EntitiesChangedEventArgs e)
        {
            try { PostMessage(new SourceNotificationMessage(s, e, EventCode.EntitiesChanged34));
            }
            catch (Exception exc) { RILCommonDebug.ErrorLog(exc, true, CryptoHelper.LookupString(72146), CryptoHelper.LookupString(70620), 510); }
        }
        /// <summary>
        /// Plain EventArgs tagged with GenericEvent64.
        /// </summary>
        private void RelayDatabaseDisconnected(object s, EventArgs e)
        {
            try { PostMessage(new SourceNotificationMessage(s, e, EventCode.GenericEvent64)); }
            catch (Exception exc) { RILCommonDebug.ErrorLog(exc, true, CryptoHelper.LookupString(72186), CryptoHelper.LookupString(70620), 523); }
        }
        /// <summary>
        /// Posts EntityEvent37 for an inserted event.
        /// </summary>
        private void RelayEventInserted(object s, EntityEventArgs e)
        {
            try { PostMessage(new SourceNotificationMessage(s, e, EventCode.EntityEvent37)); }
            catch (Exception exc) { RILCommonDebug.ErrorLog(exc, true, CryptoHelper.LookupString(72236), CryptoHelper.LookupString(70620), 534); }
        }
        /// <summary>
        /// Posts EntityEvent56 with EntityEventArgs.
        /// </summary>
        private void RelayHikVisionRecording(object s, EntityEventArgs e)
        {
            try { PostMessage(new SourceNotificationMessage(s, e, EventCode.EntityEvent56));
            }
            catch (Exception exc) { RILCommonDebug.ErrorLog(exc, true, CryptoHelper.LookupString(72272), CryptoHelper.LookupString(70620), 546); }
        }
        /// <summary>
        /// Plain EventArgs again, here with GenericEvent58; like the other generic relays it
        /// forwards no typed payload.
        /// </summary>
        private void RelayRestartSynchronization(object s, EventArgs e)
        {
            try { PostMessage(new SourceNotificationMessage(s, e, EventCode.GenericEvent58)); }
            catch (Exception exc) { RILCommonDebug.ErrorLog(exc, true, CryptoHelper.LookupString(72318), CryptoHelper.LookupString(70620), 558); }
        }
        /// <summary>
        /// TKStatusChangedEventArgs is forwarded with TkStatusChanged57.
        /// </summary>
        private void RelayTimeKeeperStatusChanged(object s, TKStatusChangedEventArgs e)
        {
            try { PostMessage(new SourceNotificationMessage(s, e, EventCode.TkStatusChanged57));
}
            catch (Exception exc) { RILCommonDebug.ErrorLog(exc, true, CryptoHelper.LookupString(72374), CryptoHelper.LookupString(70620), 570); }
        }


        /// <summary>
        /// Unlike every other relay in this part, this method is public. Code outside the class can
        /// call it directly as well as attach it as a handler, and it posts EntityEvent28.
        /// </summary>
        public void RelayEntityEvent28(object s, EntityEventArgs e)
        {
            try { PostMessage(new SourceNotificationMessage(s, e, EventCode.EntityEvent28));
            }
            catch (Exception exc) { RILCommonDebug.ErrorLog(exc, true, CryptoHelper.LookupString(72414), CryptoHelper.LookupString(70620), 582); }
        }
        /// <summary>
        /// HlxRequestEventArgs is forwarded with HlxRequest43. Its catch follows the same logging
        /// pattern as the relays above.
        /// </summary>
        private void RelayHlxRequest(object s, HlxRequestEventArgs e)
        {
            try { PostMessage(new SourceNotificationMessage(s, e, EventCode.HlxRequest43));
            }
            catch (Exception exc) { RILCommonDebug.ErrorLog(exc, true, CryptoHelper.LookupString(72440), CryptoHelper.LookupString(70620), 594); }
        }
    }
}
