/*
 * Declares the WCF operations over HLXACLinkVideoPopupInfo records. Records are addressed either
 * by a link id alone or by a link id together with a pc string. Reads and deletes follow these two
 * keys, while insert and update take the whole record.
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
	public interface IHLXACLinkVideoPopup
	{
		[OperationContract]
		HLXACLinkVideoPopupInfo[] GetHLXACLinkVideoPopupInfoLinkId(int linkid);

		/// <summary>
		/// Takes the pc string as a second key next to the link id, and returns a single record
		/// rather than an array.
		/// </summary>
		[OperationContract]
		HLXACLinkVideoPopupInfo GetHLXACLinkVideoPopupInfoLinkIdPC(int linkid, string pc);

		[OperationContract]
		HLXACLinkVideoPopupInfo InsertHLXACLinkVideoPopupInfo(HLXACLinkVideoPopupInfo info);

		[OperationContract]
		void UpdateHLXACLinkVideoPopupInfo(HLXACLinkVideoPopupInfo info);

		[OperationContract]
		void DeleteHLXACLinkVideoPopupInfoLinkId(int id);

		[OperationContract]
		void DeleteHLXACLinkVideoPopupInfoLinkIdPC(int id, string pc);
	}
}
