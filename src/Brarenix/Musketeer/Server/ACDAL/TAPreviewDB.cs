using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Mono.Data.Sqlite;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The days of the time-attendance reports: one row per user and day of a report.
	/// </summary>
	public class TAPreviewDB : BaseDB<TAPreviewDB>
	{
		protected override string[] Schema
		{
			get { return new[] { EntityTable("TAPreviews", "IdReport INTEGER NOT NULL", "IdUser INTEGER NOT NULL", "dtDate INTEGER NOT NULL", "bAbsent INTEGER NOT NULL") }; }
		}

		public override int GetFreeID()
		{
			return FreeId("TAPreviews");
		}

		private static object[] Keys(TAPreviewInfo info)
		{
			return new object[] { "IdReport", info.IdReport, "IdUser", info.IdUser, "dtDate", info.dtDate.Ticks, "bAbsent", info.bAbsent ? 1 : 0 };
		}

		internal TAPreviewInfo[] GetPreviewsByReport(int IdReport)
		{
			return Select<TAPreviewInfo>("TAPreviews", "IdReport = @p0", IdReport);
		}

		internal TAPreviewInfo GetPreviewById(long IdPreview)
		{
			return Select<TAPreviewInfo>("TAPreviews", "ID = @p0", IdPreview).FirstOrDefault();
		}

		/// <summary>
		/// The days of one user in a report, in date order.
		/// </summary>
		public TAPreviewInfo[] GetPreviewByUser(int IdReport, int IdUser)
		{
			return Select<TAPreviewInfo>("TAPreviews", "IdReport = @p0 AND IdUser = @p1", IdReport, IdUser).OrderBy(p => p.dtDate).ToArray();
		}

		/// <summary>
		/// Starts the days of a report anew for the given users: their old days and passages are
		/// deleted, and each user gets one day for every date of the report, absent on the working
		/// days of the user's schedule until the passages are computed (TAEventsDB.ComputeTAEvents).
		/// Returns the number of days written.
		/// </summary>
		public int InsertPreview(TAReportInfo reportInfo, EmployeeInfo[] empInfos)
		{
			if (reportInfo == null || empInfos == null)
				throw new ArgumentNullException(reportInfo == null ? nameof(reportInfo) : nameof(empInfos));
			DeletePreviews(reportInfo.ID, empInfos.Select(e => e.ID).ToArray());
			var days = new List<TAPreviewInfo>();
			foreach (EmployeeInfo emp in empInfos)
			{
				TAScheduleInfo schedule = TAEventsDB.Instance.GetScheduleOfUser(emp.ID);
				for (DateTime day = reportInfo.dtFrom.Date; day <= reportInfo.dtTo.Date; day = day.AddDays(1))
				{
					days.Add(new TAPreviewInfo
					{
						IdReport = reportInfo.ID,
						IdUser = emp.ID,
						tUser = emp.tDesc,
						dtDate = day,
						dtIn = day,
						dtOut = day,
						bAbsent = TAEventsDB.IsWorkingDay(schedule, day)
					});
				}
			}
			SavePreviews(days);
			return days.Count;
		}

		/// <summary>
		/// Stores many days in one transaction, giving new ones their ids.
		/// </summary>
		internal void SavePreviews(IEnumerable<TAPreviewInfo> previews)
		{
			using (SqliteConnection con = Open())
			{
				InTransaction(con, () =>
				{
					int next = NextId(con, "TAPreviews");
					foreach (TAPreviewInfo info in previews)
					{
						if (info.ID <= 0)
							info.ID = next++;
						Execute(con, "INSERT OR REPLACE INTO TAPreviews (ID, IdReport, IdUser, dtDate, bAbsent, Data) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)",
							info.ID, info.IdReport, info.IdUser, info.dtDate.Ticks, info.bAbsent ? 1 : 0, Serialize(info));
					}
				});
			}
		}

		public void UpdatePreview(TAPreviewInfo Preview)
		{
			if (GetPreviewById(Preview.ID) == null)
				throw new ArgumentException("No report day " + Preview.ID);
			Save("TAPreviews", Preview, Keys(Preview));
		}

		/// <summary>
		/// Deletes the days of a report with their passages.
		/// </summary>
		public void DeletePreviewByReport(int IdReport)
		{
			DeletePreviews(IdReport, null);
		}

		/// <summary>
		/// Deletes the days of a report (of the given users only, unless users is null) with their passages.
		/// </summary>
		private void DeletePreviews(int IdReport, int[] users)
		{
			long[] ids = GetPreviewsByReport(IdReport).Where(p => users == null || users.Contains(p.IdUser)).Select(p => (long)p.ID).ToArray();
			TADetailDB.Instance.DeleteDetailsByPreviews(ids);
			foreach (long id in ids)
				Delete("TAPreviews", "ID = @p0", id);
		}

		/// <summary>
		/// The days of a report in one table "TAPreview": ID, IdUser, tUser, dtDate, dtIn, dtOut, dHours and
		/// bAbsent, by user and date. An exceptions report holds only the absent days and those whose hours
		/// fall short of the schedule.
		/// </summary>
		public DataSet GetTAPreviewDS(int IdReport)
		{
			var table = new DataTable("TAPreview");
			table.Columns.Add("ID", typeof(int));
			table.Columns.Add("IdUser", typeof(int));
			table.Columns.Add("tUser", typeof(string));
			table.Columns.Add("dtDate", typeof(DateTime));
			table.Columns.Add("dtIn", typeof(DateTime));
			table.Columns.Add("dtOut", typeof(DateTime));
			table.Columns.Add("dHours", typeof(double));
			table.Columns.Add("bAbsent", typeof(bool));
			TAReportInfo report = TAReportDB.Instance.GetTAReportById(IdReport);
			IEnumerable<TAPreviewInfo> days = GetPreviewsByReport(IdReport).OrderBy(p => p.tUser).ThenBy(p => p.IdUser).ThenBy(p => p.dtDate);
			if (report != null && report.eType == eTAReportType.Exceptions)
				days = days.Where(p => p.bAbsent || p.iMinutes < TAEventsDB.Instance.ExpectedMinutes(p.IdUser, p.dtDate));
			foreach (TAPreviewInfo p in days)
				table.Rows.Add(p.ID, p.IdUser, p.tUser, p.dtDate, p.dtIn, p.dtOut, Math.Round(p.iMinutes / 60.0, 2), p.bAbsent);
			var ds = new DataSet("TAPreview");
			ds.Tables.Add(table);
			return ds;
		}

		/// <summary>
		/// The absent days of a report in one table "TAPreviewAbsence": ID, IdUser, tUser and dtDate.
		/// </summary>
		public DataSet GetTAPreviewAbsenceDS(int IdReport)
		{
			var table = new DataTable("TAPreviewAbsence");
			table.Columns.Add("ID", typeof(int));
			table.Columns.Add("IdUser", typeof(int));
			table.Columns.Add("tUser", typeof(string));
			table.Columns.Add("dtDate", typeof(DateTime));
			foreach (TAPreviewInfo p in Select<TAPreviewInfo>("TAPreviews", "IdReport = @p0 AND bAbsent = 1", IdReport)
				.OrderBy(p => p.tUser).ThenBy(p => p.IdUser).ThenBy(p => p.dtDate))
				table.Rows.Add(p.ID, p.IdUser, p.tUser, p.dtDate);
			var ds = new DataSet("TAPreviewAbsence");
			ds.Tables.Add(table);
			return ds;
		}
	}
}
