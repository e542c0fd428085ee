using System;
using System.Collections.Generic;
using System.Linq;
using Mono.Data.Sqlite;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The passages of the time-attendance report days.
	/// </summary>
	public class TADetailDB : BaseDB<TADetailDB>
	{
		protected override string[] Schema
		{
			get { return new[] { EntityTable("TADetails", "IdPreview INTEGER NOT NULL") }; }
		}

		/// <summary>
		/// The passages of a report day, in time order.
		/// </summary>
		public TADetailsInfo[] GetDetailByPreview(long IdPreview)
		{
			return Select<TADetailsInfo>("TADetails", "IdPreview = @p0", IdPreview).OrderBy(d => d.dtEvent).ToArray();
		}

		/// <summary>
		/// Stores a passage entered or corrected by hand (a new one when its id is 0 or less) and
		/// works its day out again from the day's passages.
		/// </summary>
		public void UpdateDetailGrid(TADetailsInfo Detail)
		{
			TAPreviewInfo day = TAPreviewDB.Instance.GetPreviewById(Detail.IdPreview);
			if (day == null)
				throw new ArgumentException("No report day " + Detail.IdPreview);
			Detail.bManual = true;
			Save("TADetails", Detail, "IdPreview", Detail.IdPreview);
			TAEventsDB.Instance.ComputeDay(day, GetDetailByPreview(Detail.IdPreview));
			TAPreviewDB.Instance.UpdatePreview(day);
		}

		/// <summary>
		/// Stores many passages in one transaction, giving them their ids.
		/// </summary>
		internal void InsertDetails(IEnumerable<TADetailsInfo> details)
		{
			using (SqliteConnection con = Open())
			{
				InTransaction(con, () =>
				{
					int next = NextId(con, "TADetails");
					foreach (TADetailsInfo info in details)
					{
						info.ID = next++;
						Execute(con, "INSERT INTO TADetails (ID, IdPreview, Data) VALUES (@p0, @p1, @p2)", info.ID, info.IdPreview, Serialize(info));
					}
				});
			}
		}

		internal void DeleteDetailsByPreviews(long[] IdPreviews)
		{
			foreach (long id in IdPreviews)
				Delete("TADetails", "IdPreview = @p0", id);
		}
	}
}
