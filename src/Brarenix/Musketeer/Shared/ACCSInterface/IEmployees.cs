/*
 * Declares the WCF operations for employees. Employees can be looked up by number, PIN, card or
 * company number, listed whole, by department, by filter or by download, and counted by group.
 * Pictures travel as raw bytes. Records can be inserted, updated or deleted singly or in bulk, and
 * the auto-open setting of an employee can be read or updated. Some results come back as DataSets
 * or as a separate Employee type.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.ServiceModel;
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Server.Licensing;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;

namespace Brarenix.Musketeer.Shared.ACCSInterface
{
	/// <summary>
	/// A client contract of the server's database facade; ServerDatabase implements it.
	/// </summary>
	[ServiceContract]
	public interface IEmployees
	{
		/// <summary>
		/// Takes only the number, while GetEmployeeByNumber adds a pic flag.
		/// </summary>
		[OperationContract]
		EmployeeInfo GetEmployeeInfoByNumber(int empnum);

		[OperationContract]
		EmployeeInfo GetEmployeeByNumber(int empnum, bool pic);

		/// <summary>
		/// These group lookups return an int, not employee records.
		/// </summary>
		[OperationContract]
		int GetEmployeesByAccessGroup(int agID);

		[OperationContract]
		int GetEmployeesByCarParkingGroup(int agID);

		[OperationContract]
		bool GetIfEmployeesInDep(int dep);

		[OperationContract]
		int GetEmployeesByCardAndCardGroup(int agID);

		[OperationContract]
		EmployeeInfo[] GetEmployeesColor();

		[OperationContract]
		EmployeeInfo GetEmployeeByPINDuress(string pin);

		[OperationContract]
		EmployeeInfo GetEmployeeByPIN(string pin);

		/// <summary>
		/// The picture comes back as a byte array, and UpdateEmployeePictureById takes the same
		/// form.
		/// </summary>
		[OperationContract]
		byte[] GetEmployeePictureByID(int UserId);

		[OperationContract]
		bool UsersWithPhotoValidation(int[] usIds);

		[OperationContract]
		void UpdateEmployeePictureById(int UserId, byte[] bytePic);

		[OperationContract]
		bool EmpNumRangeExist(long from, long to);

		/// <summary>
		/// The site is a short here, as in CardRangeExist.
		/// </summary>
		[OperationContract]
		EmployeeInfo GetEmployeeByCardNum(ulong card, short site);

		[OperationContract]
		EmployeeInfo GetEmployeeByCompanyNum(int com);

		[OperationContract]
		EmployeeInfo[] GetEmployees();

		/// <summary>
		/// Exposed as GetEmployees2 because WCF needs unique operation names; the two bools choose
		/// the sort.
		/// </summary>
		[OperationContract(Name = "GetEmployees2")]
		EmployeeInfo[] GetEmployees(bool orderByLastName, bool desc);

		/// <summary>
		/// Every filter is a separate parameter, and byand is passed with them; the filter is not
		/// carried as an object.
		/// </summary>
		[OperationContract]
		EmployeeInfo[] GetEmployeesByFilter(string firstname, string lastname, int usernumber, ulong cardnumber, string pincode, int accessgroup, int reader, bool byand, string iden, int cardandcard, int carpark, eUserFilter UserFilter);

		/// <summary>
		/// Returns Employee objects, a different type from the EmployeeInfo used elsewhere.
		/// </summary>
		[OperationContract]
		Employee[] GetClientEmployees();

		[OperationContract]
		Employee[] GetClientEmployeeByDep(int dep);

		[OperationContract]
		EmployeeInfo[] GetEmployeesByDep(int IdDep);

		/// <summary>
		/// Declared as IEnumerable, so the sequence is enumerated in full when the reply is
		/// serialized.
		/// </summary>
		[OperationContract]
		IEnumerable<EmployeeInfo> GetEmployeesByDownloadId(int dwn, int pnl);

		[OperationContract]
		AutoOpenInfo GetAutoOpenByEmployee(int empid);

		[OperationContract]
		void UpdateAutoOpen(AutoOpenInfo info);

		/// <summary>
		/// Comes back as a serialized DataSet rather than an EmployeeInfo array.
		/// </summary>
		[OperationContract]
		DataSet GetEmployeesDSForExport();

		[OperationContract]
		void DeleteEmployee(int id);

		[OperationContract]
		int InsertEmployee(EmployeeInfo info);

		/// <summary>
		/// Returns an int array, while InsertEmployee returns one int.
		/// </summary>
		[OperationContract]
		int[] MassInsertEmployees(EmployeeInfo[] employees, int accgrp);

		[OperationContract]
		void UpdateEmployee(EmployeeInfo info);

		[OperationContract]
		EmployeeInfo[] GetEmployeesTAReport();

		/// <summary>
		/// Takes a TAReportInfo and returns EmployeeInfo records.
		/// </summary>
		[OperationContract]
		EmployeeInfo[] GetEmployeesByReport(TAReportInfo ReportInfo);

		[OperationContract]
		DataSet GetTAUsersDSByDep(int IdDep);
	}
}
