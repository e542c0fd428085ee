/*
 * WCF service contract covering two record kinds: user fields and the list entries attached to a
 * field. Both kinds can be inserted one at a time with an int result, updated, deleted by id, or
 * deleted through parameterless calls. List entries can also be inserted as an array and deleted
 * by field id, and fields can be changed in bulk.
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
	public interface IUserFieldList
	{
		[OperationContract]
		UserFieldListInfo[] GetUserFieldListByField(int field);

		[OperationContract]
		UserFieldListInfo[] GetUserFieldList();

		/// <summary>
		/// Takes no arguments, so nothing in the signature narrows what it removes;
		/// DeleteUserFields below has the same shape.
		/// </summary>
		[OperationContract]
		void DeleteUserFieldList();

		[OperationContract]
		void DeleteUserFieldListByID(int id);

		[OperationContract]
		void DeleteUserFieldListByFieldId(int id);

		[OperationContract]
		int InsertUserFieldList(UserFieldListInfo info);

		[OperationContract]
		UserFieldListInfo[] InsertUserFieldListList(UserFieldListInfo[] infos);

		[OperationContract]
		void UpdateUserFieldList(UserFieldListInfo info);

		[OperationContract]
		UserFieldInfo[] GetUserFields();

		[OperationContract]
		UserFieldInfo GetUserFieldByFieldID(int id);

		[OperationContract]
		void DeleteUserFields();

		[OperationContract]
		void DeleteUserFieldByID(int id);

		[OperationContract]
		void UpdateUserField(UserFieldInfo info);

		/// <summary>
		/// Carries three separate arrays in one message, one each for insert, update and delete, so
		/// a whole edit goes over in a single round trip.
		/// </summary>
		[OperationContract]
		void MassUpdateUserFields(UserFieldInfo[] toinsert, UserFieldInfo[] toupdate, UserFieldInfo[] todelete);

		[OperationContract]
		int InsertUserField(UserFieldInfo info);
	}
}
