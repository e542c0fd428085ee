using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// Works the time-attendance report days out from the access events the panels stored.
	/// </summary>
	public class TAEventsDB : BaseDB<TAEventsDB>
	{
		/// <summary>
		/// Writes the days of a report for the given users from the stored access events: every
		/// passage of a user at a reader of the report's time group (at any reader when it names
		/// none) becomes a passage of the day, the day's first entry and last exit and the minutes
		/// from each entry to the exit after it are worked out, and a working day without passages
		/// is an absence. The users' earlier days of the report, corrections by hand included, are
		/// replaced.
		/// </summary>
		public void ComputeTAEvents(TAReportInfo _reportInfo, EmployeeInfo[] empInfos)
		{
			if (_reportInfo == null || empInfos == null)
				throw new ArgumentNullException(_reportInfo == null ? nameof(_reportInfo) : nameof(empInfos));
			TAPreviewDB.Instance.InsertPreview(_reportInfo, empInfos);
			Dictionary<int, bool> readers = null;
			if (_reportInfo.IdTimegroup > 0)
				readers = TAReadersDB.Instance.GetTAReadersByTimegroup(_reportInfo.IdTimegroup).ToDictionary(r => r.IdReader, r => r.bIn);
			var users = new HashSet<int>(empInfos.Select(e => e.ID));
			ILookup<Tuple<int, DateTime>, EventPanelInfo> passages = EventDB.Instance
				.GetEventsAccess(_reportInfo.dtFrom.Date, _reportInfo.dtTo.Date.AddDays(1).AddTicks(-1), -1)
				.Where(e => e.IdReader > 0 && users.Contains(e.IdEmpNum) && (readers == null || readers.ContainsKey(e.IdReader)))
				.ToLookup(e => Tuple.Create(e.IdEmpNum, e.dtEventReal.Date));
			var details = new List<TADetailsInfo>();
			TAPreviewInfo[] days = TAPreviewDB.Instance.GetPreviewsByReport(_reportInfo.ID).Where(p => users.Contains(p.IdUser)).ToArray();
			foreach (TAPreviewInfo day in days)
			{
				bool next = true;
				var dayDetails = new List<TADetailsInfo>();
				foreach (EventPanelInfo evt in passages[Tuple.Create(day.IdUser, day.dtDate)].OrderBy(e => e.dtEventReal))
				{
					// Without a time group, passages are taken as entry and exit in turn.
					bool bIn = readers != null ? readers[evt.IdReader] : next;
					next = !bIn;
					dayDetails.Add(new TADetailsInfo { IdPreview = day.ID, IdReader = evt.IdReader, dtEvent = evt.dtEventReal, bIn = bIn });
				}
				ComputeDay(day, dayDetails);
				details.AddRange(dayDetails);
			}
			TADetailDB.Instance.InsertDetails(details);
			TAPreviewDB.Instance.SavePreviews(days);
		}

		/// <summary>
		/// Works one day out from its passages: the first entry, the last exit, the minutes from
		/// each entry to the first exit after it, and absent when a working day has no passage.
		/// </summary>
		internal void ComputeDay(TAPreviewInfo day, IEnumerable<TADetailsInfo> details)
		{
			TADetailsInfo[] sorted = details.OrderBy(d => d.dtEvent).ToArray();
			TADetailsInfo firstIn = sorted.FirstOrDefault(d => d.bIn);
			TADetailsInfo lastOut = sorted.LastOrDefault(d => !d.bIn);
			day.dtIn = firstIn != null ? firstIn.dtEvent : day.dtDate;
			day.dtOut = lastOut != null ? lastOut.dtEvent : day.dtDate;
			double minutes = 0;
			DateTime? entered = null;
			foreach (TADetailsInfo d in sorted)
			{
				if (d.bIn)
				{
					if (entered == null)
						entered = d.dtEvent;
				}
				else if (entered != null)
				{
					minutes += (d.dtEvent - entered.Value).TotalMinutes;
					entered = null;
				}
			}
			day.iMinutes = (int)minutes;
			day.bAbsent = sorted.Length == 0 && IsWorkingDay(GetScheduleOfUser(day.IdUser), day.dtDate);
		}

		/// <summary>
		/// The schedule of a user's time group, or null.
		/// </summary>
		internal TAScheduleInfo GetScheduleOfUser(int IdUser)
		{
			TATimegroupInfo group = TATimegroupDB.Instance.GetTimegroupByUser(IdUser);
			return group != null && group.IdSchedule > 0 ? TAScheduleDB.Instance.GetScheduleById(group.IdSchedule) : null;
		}

		/// <summary>
		/// Whether the schedule expects work on the day; without a schedule no day is a working day.
		/// </summary>
		internal static bool IsWorkingDay(TAScheduleInfo schedule, DateTime day)
		{
			return schedule != null && schedule.bWork && schedule.bDays != null && schedule.bDays.Length == 7 && schedule.bDays[(int)day.DayOfWeek];
		}

		/// <summary>
		/// The minutes a user's schedule expects on a day: the working day less its breaks.
		/// </summary>
		internal int ExpectedMinutes(int IdUser, DateTime day)
		{
			TAScheduleInfo schedule = GetScheduleOfUser(IdUser);
			if (!IsWorkingDay(schedule, day))
				return 0;
			double minutes = (schedule.dtEnd.TimeOfDay - schedule.dtStart.TimeOfDay).TotalMinutes;
			foreach (TABreakInfo b in TABreakDB.Instance.GetBreaksBySchedule(schedule.ID).Where(b => b.iDay == (byte)day.DayOfWeek))
				minutes -= (b.dtTo.TimeOfDay - b.dtFrom.TimeOfDay).TotalMinutes;
			return Math.Max(0, (int)minutes);
		}
	}
}
