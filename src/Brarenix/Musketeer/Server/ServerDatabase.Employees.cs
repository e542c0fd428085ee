/*
 * Exposes the employee queries and updates of the server's shared database object, plus one
 * handler that passes download-insert notifications on to registered listeners. Each public
 * employee method calls EnsureReadyAndTrack with a label, then hands its arguments unchanged to
 * the EmployeesDB singleton and returns whatever that layer returns. When the data layer throws,
 * the exception is logged, and most methods either call themselves once more with the same
 * arguments or give up with a default result. That default is null for objects and arrays, 0 for
 * counts and false for yes/no answers. Callers therefore receive a plain value instead of an
 * exception.
 */
using System;
using System.Data.SqlClient;
using System.Drawing.Imaging;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Data.SqlTypes;
using System.Linq;
using Microsoft.Win32;
using System.Security.Cryptography;
using System.Net.Mail;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.SharedResources;
using System.ComponentModel;

namespace Brarenix.Musketeer.Server
{
    public sealed partial class ServerDatabase : IServerDB, IAccessGrp, IGeneralCComm, IACComm, ICards, IDepartment, IDoors,
                            IHasAlarm, IEmployees, IEvent, IHoliday, IMessage, INetworks, IPanels, IReaders, ITimeZone,
                            IOperator, IAccReaderTZ, IProtocol, IAreaReader, IAccessArea, IStatusMap, ISiteCode,
                            IInput, IOutput, IInputGroup, IOutputGroup, IInputPanel, IOutputPanel, ILinksPanel,
                            ILinkAlarmPC, IAntipReader, IGlobalAp, ISlot, IDownload, IEmployeeUserField,
                            IUserField, IBackup, IRun, IColor, IUserFieldList, ICompanyDetails, IPanelFilter, IAlarm,
                            IViTraxServer, ICameraViTrax, ICameraOptions, ICameraSnapshots, IReaderAccess, IDoorWarning,
                            INetworksDaylight, IEventFilter, IHlxPanel, IHlxAutomationSettings, IHlxMessage, IHlxZone,
                            IHlxEnrollment, IHlxDelays, IHlxAutoArming, IHlxSirens, IHlxGeneralSecurity,
                            IHlxExtendedOption, IHlxCommunication, IHlxGprs, IHlxPrivateReporting, IHlxCentralStation,
                            IHlxMiscellaneous, IHlxProtocol, IHlxSecurity, IHlxEvent, IHLXACLink, IHLXACLinkVideoPopup,
                            IHLXDoorRemoteActivation, IHLXReaderRemoteActivation, IUserGroupCarParking, IExtraAction,
                            ITASchedule, ITAPayment, ITABreak, ITATimegroup, ITAReaders, ITAReport, ITAPreview,
                            ITAEvents, ITADetails, IReaderRuleData, IReaderFormat, IReaderFormatRules,
                            IUserCardAndCardGroup, ICardAutomations, ICardClubDesign, IUserStatus,
                            IHikVisionServer, IHikVisionCamera, IInterlink, ICardDesignField,
                            ITimeKeeper, Brarenix.Musketeer.Shared.ACCSInterface.ISite, ILprServer,
                            IVehicle, IVehicleManufactor, IVehicleType, IVehicleAccessGroup,
                            IVehicleAccessGrpCameraTZ, ILPROutput

    {
        #region IServerDB Members

        #region FromIDbChange

        // Forwards a download-insert event to the shared entityChangedHandler under the same
        // sender and event arguments. Nothing is raised when no handler is attached.
        private void OnDownloadInserted(object sender, EntityEventArgs e)
        {
#pragma warning disable 168
            try
            {
                // Reads and invokes the delegate field in two steps. A listener removed by another
                // thread between the check and the call would surface inside this try.
                if (entityChangedHandler != null)
                    entityChangedHandler(sender, e);
            }
            catch (Exception ex)
            {
                // A listener that throws is logged here and the exception goes no further, so this
                // handler never fails for its caller.
                RILCommonDebug.ErrorLog(ex, true);
            }

#pragma warning restore 168
        }
        #endregion
        #endregion

        #region IEmployees Members
        // Uses the "GetEmployeeByNumber" label for both tracking and logging, so its calls and
        // errors are recorded under the same name as GetEmployeeByNumber below.
        public EmployeeInfo GetEmployeeInfoByNumber(int empnum)
        {
            EnsureReadyAndTrack("GetEmployeeByNumber");
            try
            {
                return EmployeesDB.Instance.GetEmployeeInfoByNumber(empnum);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "GetEmployeeByNumber");
                // Retries by recursion. The names GetCallerFunction reports at depths 1 and 2 are
                // compared, and only when they differ is the same call repeated. The repeated call
                // runs through this same catch, so how many attempts happen depends on what
                // GetCallerFunction returns for the nested frame. When no retry is made, the
                // result is null.
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetEmployeeInfoByNumber(empnum) : null;
            }
        }
        // The pic flag defaults to false and is passed straight through to the data layer. Any
        // effect it has on the returned employee is decided there.
        public EmployeeInfo GetEmployeeByNumber(int empnum,bool pic = false)
        {
            EnsureReadyAndTrack("GetEmployeeByNumber");
            try
            {
                return EmployeesDB.Instance.GetEmployeeByNumber(empnum,pic);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "GetEmployeeByNumber");
                // A retry keeps the caller's pic value, so a second attempt asks for the same
                // picture option as the first.
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetEmployeeByNumber(empnum,pic) : null;
            }
        }
        // Returns a count from the data layer. On a failure that is not retried the result is 0,
        // which looks the same as an access group with no members.
        public int GetEmployeesByAccessGroup(int agID)
        {
            EnsureReadyAndTrack("GetEmployeesByAccessGroup");
            try
            {

                return EmployeesDB.Instance.GetEmployeesByAccessGroup(agID);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "GetEmployeesByAccessGroup");
                // The integer fallback of 0 means a caller cannot tell an empty result from a
                // failed query. Only the error log records the difference.
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetEmployeesByAccessGroup(agID) : 0;
            }
        }
        // Works like GetEmployeesByAccessGroup, but the agID argument is forwarded to the
        // car-parking query. The same value 0 comes back when no retry happens.
        public int GetEmployeesByCarParkingGroup(int agID)
        {
            EnsureReadyAndTrack("GetEmployeesByCarParkingGroup");
            try
            {

                return EmployeesDB.Instance.GetEmployeesByCarParkingGroup(agID);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "GetEmployeesByCarParkingGroup");
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetEmployeesByCarParkingGroup(agID) : 0;
            }
        }
        // Answers whether a department has employees. A failed lookup with no retry yields false,
        // so a caller checking before deleting a department would see it as empty.
        public bool GetIfEmployeesInDep(int dep)
        {
            EnsureReadyAndTrack("GetIfEmployeesInDep");
            try
            {

                return EmployeesDB.Instance.GetIfEmployeesInDep(dep);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "GetIfEmployeesInDep");
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetIfEmployeesInDep(dep) : false;
            }
        }
        // Forwards the group id to the card-and-card-group count. The same logging and retry-or-0
        // fallback applies.
        public int GetEmployeesByCardAndCardGroup(int agID)
        {
            EnsureReadyAndTrack("GetEmployeesByCardAndCardGroup");
            try
            {

                return EmployeesDB.Instance.GetEmployeesByCardAndCardGroup(agID);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "GetEmployeesByCardAndCardGroup");
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetEmployeesByCardAndCardGroup(agID) : 0;
            }
        }



        // Returns the employee array built by the data layer's color query. A failure with no
        // retry gives null, not an empty array, so callers must check for null before iterating.
        public EmployeeInfo[] GetEmployeesColor()
        {
            EnsureReadyAndTrack("GetEmployeesColor");
            try
            {
                return EmployeesDB.Instance.GetEmployeesColor();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "GetEmployeesColor");
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetEmployeesColor() : null;
            }
        }
        // The PIN string, including null or an empty value, is passed untouched. Any matching
        // rules for the duress lookup belong to EmployeesDB.
        public EmployeeInfo GetEmployeeByPINDuress(string pin)
        {
            EnsureReadyAndTrack("GetEmployeeByPINDuress");
            try
            {
                return EmployeesDB.Instance.GetEmployeeByPINDuress(pin);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "GetEmployeeByPINDuress");
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetEmployeeByPINDuress(pin) : null;
            }
        }


        // Same pass-through as the duress lookup but calls the data layer's plain PIN query. Null
        // means either no usable result or a failed call.
        public EmployeeInfo GetEmployeeByPIN(string pin)
        {
            EnsureReadyAndTrack("GetEmployeeByPIN");
            try
            {
                return EmployeesDB.Instance.GetEmployeeByPIN(pin);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "GetEmployeeByPIN");
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetEmployeeByPIN(pin) : null;
            }
        }
        // Returns the stored picture bytes for a user id. Null comes back from the catch path when
        // no retry is made.
        public byte[] GetEmployeePictureByID(int UserId)
        {
            EnsureReadyAndTrack("GetEmployeePictureByID");
            try
            {
                return EmployeesDB.Instance.GetEmployeePictureByID(UserId);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "GetEmployeePictureByID");
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetEmployeePictureByID(UserId) : null;
            }
        }
        // The whole id array goes to the data layer in one call. On a retry the same array
        // reference is passed again, so any change made to it by the first attempt would also be
        // seen by the second.
        public bool UsersWithPhotoValidation(int[] usIds)
        {
            EnsureReadyAndTrack("UsersWithPhotoValidation");
            try
            {
                return EmployeesDB.Instance.UsersWithPhotoValidation(usIds);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "UsersWithPhotoValidation");
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? UsersWithPhotoValidation(usIds) : false;
            }
        }
        // Unlike the read methods, this one has no retry. A failed update is logged and the method
        // returns normally, so the caller gets no sign that the picture was not saved.
        public void UpdateEmployeePictureById(int UserId, byte[] bytePic)
        {
            EnsureReadyAndTrack("UpdateEmployeePictureById");
            try
            {
                EmployeesDB.Instance.UpdateEmployeePictureById(UserId, bytePic);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "UpdateEmployeePictureById");
            }
        }
        // Both bounds are forwarded as given. Which order of from and to is accepted, and whether
        // the ends are inclusive, is decided by EmployeesDB.
        public bool EmpNumRangeExist(long from, long to)
        {
            EnsureReadyAndTrack("EmpNumRangeExist");
            try
            {
                return EmployeesDB.Instance.EmpNumRangeExist(from, to);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "EmpNumRangeExist");
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? EmpNumRangeExist(from, to) : false;
            }
        }
        // The card number and site code are passed together, so one card number may resolve
        // differently under different site values.
        public EmployeeInfo GetEmployeeByCardNum(ulong card, short site)
        {
            EnsureReadyAndTrack("GetEmployeeByCardNum");
            try
            {
                return EmployeesDB.Instance.GetEmployeeByCardNum(card, site);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "GetEmployeeByCardNum");
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetEmployeeByCardNum(card, site) : null;
            }
        }
        // Looks up a single employee by the company number. Null is returned on a failure that is
        // not retried.
        public EmployeeInfo GetEmployeeByCompanyNum(int com)
        {
            EnsureReadyAndTrack("GetEmployeeByCompanyNum");
            try
            {
                return EmployeesDB.Instance.GetEmployeeByCompanyNum(com);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "GetEmployeeByCompanyNum");
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetEmployeeByCompanyNum(com) : null;
            }
        }
        // This overload and the sorted one below share the "GetEmployees" label, so tracking and
        // error logs do not tell them apart.
        public EmployeeInfo[] GetEmployees()
        {
            EnsureReadyAndTrack("GetEmployees");
            try
            {
                return EmployeesDB.Instance.GetEmployees();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "GetEmployees");
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetEmployees() : null;
            }
        }
        // The two flags are forwarded as they are. With orderByLastName false and desc true, for
        // example, the data layer receives exactly that pair.
        public EmployeeInfo[] GetEmployees(bool orderByLastName, bool desc)
        {
            EnsureReadyAndTrack("GetEmployees");
            try
            {
                return EmployeesDB.Instance.GetEmployees(orderByLastName, desc);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "GetEmployees");
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetEmployees(orderByLastName, desc) : null;
            }
        }

        // Passes all twelve filter values to the data layer in the same order, including byand and
        // the eUserFilter selector. A retry repeats them unchanged.
        public EmployeeInfo[] GetEmployeesByFilter(string firstname, string lastname, int usernumber, ulong cardnumber, string pincode,
                                                   int accessgroup, int reader, bool byand, string iden, int cardandcard, int carpark, eUserFilter UserFilter)
        {
            EnsureReadyAndTrack("GetEmployeesByFilter");
            try
            {

                return EmployeesDB.Instance.GetEmployeesByFilter(firstname, lastname, usernumber, cardnumber, pincode, accessgroup,
                                                                 reader, byand, iden, cardandcard, carpark, UserFilter);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "GetEmployeesByFilter");
                // The retry rebuilds the full argument list, so a parameter added to this method
                // must also be added here. Otherwise the retry calls a different overload or fails
                // to compile.
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ?
                       GetEmployeesByFilter(firstname, lastname, usernumber, cardnumber, pincode, accessgroup, reader, byand, iden, cardandcard, carpark, UserFilter) : null;


            }
        }


        public Employee[] GetClientEmployees()
        {
            RILCommonDebug.ErrorLog(new NotImplementedException(), true);
            return null;
        }


        public Employee[] GetClientEmployeeByDep(int dep)
        {
            RILCommonDebug.ErrorLog(new NotImplementedException(), true);
            return null;
        }

        /// <summary>
        /// Gets employees by department.
        /// </summary>
        /// <param name="IdDep">The dep.</param>
        /// <returns></returns>
        public EmployeeInfo[] GetEmployeesByDep(int IdDep)
        {
            // Tracked under "GetEmployeesByDep". As with the other array queries, a failure with
            // no retry returns null.
            EnsureReadyAndTrack("GetEmployeesByDep");
            try
            {

                return EmployeesDB.Instance.GetEmployeesByDep(IdDep);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true, "GetEmployeesByDep");
                // The department id is reused on the retry. No check on its range is made at this
                // layer.
                return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetEmployeesByDep(IdDep) : null;
            }
        }



        #endregion
    }
}
