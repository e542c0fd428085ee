// Stand-in for the maker's reporting library (Brarenix.Musketeer.Server.ReportingDAL), which
// writes the reports that operators schedule and which can't be had. Only what the server calls
// (ServerDatabase.Reporting, GetScheduledReports on the engine's timer) and a way to schedule a
// report: each scheduled report has a name, the folder its files go to, when it is next due, how
// many days apart it runs (0: once) and where its lines come from. GetScheduledReports writes
// the file of the report due first and moves that report on.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Brarenix.Musketeer.Server.ReportingDAL
{
	/// <summary>
	/// A report written on a schedule.
	/// </summary>
	public sealed class ScheduledReport
	{
		public string Name = string.Empty;

		public string Folder = string.Empty;

		public DateTime NextDue;

		public int PeriodDays;

		/// <summary>
		/// The report's lines, read when it is written.
		/// </summary>
		public Func<IEnumerable<string>> Lines = () => new string[0];
	}

	/// <summary>
	/// The scheduled reports.
	/// </summary>
	public sealed class ScheduledReporting
	{
		private readonly List<ScheduledReport> reports = new List<ScheduledReport>();

		public void AddScheduledReport(ScheduledReport report)
		{
			lock (reports)
				reports.Add(report);
		}

		/// <summary>
		/// Writes the report due first as Folder/Name_yyyyMMdd_HHmmss.txt and returns the file's
		/// path, or null when no report is due. The report is then next due one period later, or,
		/// run once, leaves the schedule.
		/// </summary>
		public string GetScheduledReports()
		{
			ScheduledReport due;
			DateTime now = DateTime.Now;
			lock (reports)
			{
				due = reports.Where(r => r.NextDue <= now).OrderBy(r => r.NextDue).FirstOrDefault();
				if (due == null)
					return null;
				if (due.PeriodDays > 0)
					due.NextDue = now.AddDays(due.PeriodDays);
				else
					reports.Remove(due);
			}
			Directory.CreateDirectory(due.Folder);
			string file = Path.Combine(due.Folder, due.Name + "_" + now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture) + ".txt");
			File.WriteAllLines(file, due.Lines());
			return file;
		}
	}
}
