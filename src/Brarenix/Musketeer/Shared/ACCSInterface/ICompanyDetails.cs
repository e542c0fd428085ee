/*
 * Declares the WCF operations for company details, a single read and update, together with queries
 * that hand out or check company numbers as ints.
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
	public interface ICompanyDetails
	{
		[OperationContract]
		CompanyDetailsInfo GetCompanyDetails();

		[OperationContract]
		void UpdateCompanyDetails(CompanyDetailsInfo info);

		[OperationContract]
		int GetFreeEmpCompany();

		[OperationContract]
		int GetFreeEmpCompanySecond();

		/// <summary>
		/// Takes a starting number and returns an int; the contract does not limit start.
		/// </summary>
		[OperationContract]
		int GetMinEmpCompanyFree(int start);

		/// <summary>
		/// Yes/no check on one company number.
		/// </summary>
		[OperationContract]
		bool IsFreeEmpCompany(int com);
	}
}
