using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The details of the company: one record.
	/// </summary>
	public class CompanyDetailsDB : BaseDB<CompanyDetailsDB>
	{
		protected override string[] Schema
		{
			get { return new[] { EntityTable("CompanyDetails") }; }
		}

		/// <summary>
		/// The company details, empty ones when none are stored yet.
		/// </summary>
		public CompanyDetailsInfo GetCompanyDetails()
		{
			return SelectById<CompanyDetailsInfo>("CompanyDetails", 1) ?? new CompanyDetailsInfo { ID = 1 };
		}

		public void UpdateCompanyDetails(CompanyDetailsInfo info)
		{
			if (info == null)
				throw new ArgumentNullException(nameof(info));
			info.ID = 1;
			Save("CompanyDetails", info);
		}
	}
}
