using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The time-attendance reports, and the users and departments they can cover.
	/// </summary>
	public class TAReportDB : BaseDB<TAReportDB>
	{
		protected override string[] Schema
		{
			get { return new[] { EntityTable("TAReports", "eType INTEGER NOT NULL") }; }
		}

		public override int GetFreeID()
		{
			return FreeId("TAReports");
		}

		public TAReportInfo[] GetTAReports()
		{
			return Select<TAReportInfo>("TAReports");
		}

		/// <summary>
		/// The reports, with the exceptions reports when bExcept is true and without them when false.
		/// </summary>
		public TAReportInfo[] GetTAReportsAndExcept(bool bExcept)
		{
			return bExcept ? GetTAReports() : Select<TAReportInfo>("TAReports", "eType <> @p0", (int)eTAReportType.Exceptions);
		}

		public TAReportInfo[] GetTAReportsByType(eTAReportType etypeRpt)
		{
			return Select<TAReportInfo>("TAReports", "eType = @p0", (int)etypeRpt);
		}

		public TAReportInfo GetTAReportById(int IdReport)
		{
			return SelectById<TAReportInfo>("TAReports", IdReport);
		}

		public int InsertTAReport(TAReportInfo info)
		{
			if (info.dtTo < info.dtFrom)
				throw new ArgumentException("The report ends before it starts");
			if (info.ID > 0 && GetTAReportById(info.ID) != null)
				info.ID = 0;
			return Save("TAReports", info, "eType", (int)info.eType);
		}

		public void UpdateTAReport(TAReportInfo info)
		{
			if (GetTAReportById(info.ID) == null)
				throw new ArgumentException("No report " + info.ID);
			if (info.dtTo < info.dtFrom)
				throw new ArgumentException("The report ends before it starts");
			Save("TAReports", info, "eType", (int)info.eType);
		}

		/// <summary>
		/// Deletes a report with its days and passages.
		/// </summary>
		public void DeleteTAReport(int IdReport)
		{
			Delete("TAReports", "ID = @p0", IdReport);
			TAPreviewDB.Instance.DeletePreviewByReport(IdReport);
		}

		/// <summary>
		/// Every user.
		/// </summary>
		internal EmployeeInfo[] ReadEmployees()
		{
			return EmployeesDB.Instance.GetEmployees();
		}

		/// <summary>
		/// The users of time attendance: those in a time group.
		/// </summary>
		public EmployeeInfo[] GetEmployeesTAReport()
		{
			var users = new HashSet<int>(TATimegroupDB.Instance.GetTimegroups().SelectMany(g => g.IdUsers));
			return ReadEmployees().Where(e => users.Contains(e.ID)).ToArray();
		}

		/// <summary>
		/// The departments of the users of time attendance.
		/// </summary>
		public DepartmentInfo[] GetDepartmentsTAReport()
		{
			return GetEmployeesTAReport().Select(e => e.IdDepartment).Where(d => d > 0).Distinct().OrderBy(d => d)
				.Select(d => DepartmentDB.Instance.GetDepartmentById(d)).Where(d => d != null).ToArray();
		}

		/// <summary>
		/// The users a report covers: its chosen users, else the users of time attendance of its
		/// department (of every department when it names none).
		/// </summary>
		public EmployeeInfo[] GetEmployeesByReport(TAReportInfo ReportInfo)
		{
			if (ReportInfo.IdUsers != null && ReportInfo.IdUsers.Length > 0)
				return ReadEmployees().Where(e => ReportInfo.IdUsers.Contains(e.ID)).ToArray();
			return GetEmployeesTAReport().Where(e => ReportInfo.IdDepartment <= 0 || e.IdDepartment == ReportInfo.IdDepartment).ToArray();
		}
	}
}
