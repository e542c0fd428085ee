using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The enrolment of the HLX panels, one row per panel (the row's id is the panel's).
	/// </summary>
	public class HlxEnrollmentDB : BaseDB<HlxEnrollmentDB>
	{
		protected override string[] Schema
		{
			get { return new[] { EntityTable("HlxEnrollments", "bFromPanel INTEGER NOT NULL") }; }
		}

		/// <summary>
		/// The enrolment of a panel; empty ones when none are stored yet.
		/// </summary>
		public HlxEnrollmentInfo GetHlxEnrollmentInfo(int id)
		{
			return SelectById<HlxEnrollmentInfo>("HlxEnrollments", id) ?? new HlxEnrollmentInfo { ID = id };
		}

		/// <summary>
		/// Stores the enrolment of a panel (info.ID): isLoad is true when they were read from the panel,
		/// false when they were changed here and the panel does not hold them yet.
		/// </summary>
		public void UpdateHlxEnrollmentInfo(HlxEnrollmentInfo info, bool isLoad)
		{
			if (info.ID <= 0)
				throw new ArgumentException("No panel given");
			Save("HlxEnrollments", info, "bFromPanel", isLoad ? 1 : 0);
		}
	}
}
