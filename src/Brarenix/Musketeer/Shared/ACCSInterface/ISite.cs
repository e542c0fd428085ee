/*
 * WCF service contract for site records and their site codes. Sites are listed, fetched, inserted
 * with an int result, updated and deleted by id, while site codes are read and deleted by reader
 * and inserted one SiteCodeInfo at a time with no return value. GetSiteCodesListByReaderType
 * returns only ints, selected by an eCardType.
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
	public interface ISite
	{
		[OperationContract]
		SiteInfo[] GetSites();

		[OperationContract]
		SiteInfo GetSiteById(int id);

		[OperationContract]
		void DeleteSite(int id);

		[OperationContract]
		int InsertSite(SiteInfo info);

		[OperationContract]
		void UpdateSite(SiteInfo info);

		[OperationContract]
		SiteCodeInfo[] GetSiteByReader(int rdr);

		[OperationContract]
		int[] GetSiteCodesListByReaderType(eCardType crdtype);

		[OperationContract]
		void DeleteSiteByReader(int rdr);

		[OperationContract]
		void InsertSiteCode(SiteCodeInfo info);
	}
}
