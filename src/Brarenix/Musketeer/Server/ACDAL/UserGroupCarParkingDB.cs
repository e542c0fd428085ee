using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The user groups of the car parks, each with its count of cars in.
	/// </summary>
	public class UserGroupCarParkingDB : BaseDB<UserGroupCarParkingDB>
	{
		protected override string[] Schema
		{
			get { return new[] { EntityTable("UserGroupCarParkings", "iAccessAreaId INTEGER NOT NULL") }; }
		}

		public override int GetFreeID()
		{
			return FreeId("UserGroupCarParkings");
		}

		private void Store(UserGroupCarParkingInfo info)
		{
			Save("UserGroupCarParkings", info, "iAccessAreaId", info.iAccessAreaId);
		}

		private void Changed(UserGroupCarParkingInfo info, EntityAction action)
		{
			OnEntityChanged(new EntitiesChangedEventArgs(new BaseEntityInfo[] { info }, EntityType.CarParkingUserGroup, action));
		}

		public UserGroupCarParkingInfo[] GetUserGroupCarParking()
		{
			return Select<UserGroupCarParkingInfo>("UserGroupCarParkings");
		}

		public UserGroupCarParkingInfo GetUserGroupCarParkingById(int IdGrp)
		{
			return SelectById<UserGroupCarParkingInfo>("UserGroupCarParkings", IdGrp);
		}

		/// <summary>
		/// The groups of a car park (access area).
		/// </summary>
		public UserGroupCarParkingInfo[] GetUserGroupCarParkingByAccAreaId(int IdGrp)
		{
			return Select<UserGroupCarParkingInfo>("UserGroupCarParkings", "iAccessAreaId = @p0", IdGrp);
		}

		public int GetUserGroupCarParkingNum()
		{
			return Convert.ToInt32(Scalar("SELECT COUNT(*) FROM UserGroupCarParkings"));
		}

		/// <summary>
		/// Stores a new group of a car park and returns its id. The access area must exist and be a
		/// car park.
		/// </summary>
		public int InsertUserGroupCarParking(UserGroupCarParkingInfo grp)
		{
			AccAreaInfo area = AccAreaDB.Instance.GetAccessAreaByID(grp.iAccessAreaId);
			if (area == null || !area.IsParking)
				throw new ArgumentException("Access area " + grp.iAccessAreaId + " is not a car park");
			if (grp.ID > 0 && GetUserGroupCarParkingById(grp.ID) != null)
				grp.ID = 0;
			Store(grp);
			Changed(grp, EntityAction.Insert);
			return grp.ID;
		}

		public void UpdateUserGroupCarParking(UserGroupCarParkingInfo grp)
		{
			if (GetUserGroupCarParkingById(grp.ID) == null)
				throw new ArgumentException("No car park user group " + grp.ID);
			Store(grp);
			Changed(grp, EntityAction.Update);
		}

		/// <summary>
		/// Stores the count of a group's cars in; the change is announced unless noEvents.
		/// </summary>
		public void UpdateUserGroupCarParkingCounter(UserGroupCarParkingInfo info, bool noEvents)
		{
			UserGroupCarParkingInfo grp = GetUserGroupCarParkingById(info.ID);
			if (grp == null)
				return;
			grp.iCarParkingCurrCount = info.iCarParkingCurrCount;
			Store(grp);
			if (!noEvents)
				Changed(grp, EntityAction.Update);
		}

		/// <summary>
		/// Stores how many cars a group may have in.
		/// </summary>
		public void UpdateUserGroupCarParkingMaxCounter(UserGroupCarParkingInfo grp)
		{
			UserGroupCarParkingInfo stored = GetUserGroupCarParkingById(grp.ID);
			if (stored == null)
				return;
			stored.iCarParkingMaxCount = grp.iCarParkingMaxCount;
			Store(stored);
			Changed(stored, EntityAction.Update);
		}

		public void DeleteUserGroupCarParkingById(int grpinfoID)
		{
			UserGroupCarParkingInfo grp = GetUserGroupCarParkingById(grpinfoID);
			Delete("UserGroupCarParkings", "ID = @p0", grpinfoID);
			if (grp != null)
				Changed(grp, EntityAction.Delete);
		}

		/// <summary>
		/// Deletes the groups of a car park.
		/// </summary>
		public void DeleteUserGroupCarParkingByAccArea(int accID)
		{
			UserGroupCarParkingInfo[] groups = GetUserGroupCarParkingByAccAreaId(accID);
			Delete("UserGroupCarParkings", "iAccessAreaId = @p0", accID);
			if (groups.Length > 0)
				OnEntityChanged(new EntitiesChangedEventArgs(groups, EntityType.CarParkingUserGroup, EntityAction.Delete));
		}
	}
}
